using System;
using System.Collections.Generic;
using System.Data;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.QueryManagement.InputObjects;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;
using Torvonix.TestScenarios.Others;
using Torvonix.TestScenarios;

namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Scenario for terminate Checklist
    /// </summary>
    public class TerminateEntityScenario
    {
        /// <summary>
        /// The checklist type must exist in the ChecklistType lookup table before a checklist can
        /// be created, so CreateCheckList adds it first.
        /// </summary>
        private const string CHECKLIST_TYPE = "UXFAB_NA";

        /// <summary>
        /// Create change set.
        /// </summary>
        /// <returns>Changeset</returns>
        public static ChangeSet CreateChangeSet()
        {
            CreateObjectInput changeSetinput = new CreateObjectInput();
            // The GUID suffix keeps names unique, so repeated runs never collide on an existing
            // change set.
            ChangeSet changeSet = new ChangeSet()
            {
                Name = "ChangeSetTest_" + Guid.NewGuid(),
                Type = "General"
            };
            changeSetinput.Object = changeSet;
            return (ChangeSet)changeSetinput.CreateObjectSync().Object;

        }

        /// <summary>
        /// Create checklist scenario.
        /// </summary>
        /// <param name="changeSet">ChangeSet assigned to the checklist.</param>
        /// <returns>Checklist</returns>
        public static Checklist CreateCheckList(ChangeSet changeSet)
        {
            // Create Lookup tables
            CreateChecklistType();
            CreateObjectInput input = new CreateObjectInput();
            Checklist checkList = new Checklist()
            {
                Name = "CheckListTest_" + Guid.NewGuid(),
                ExecutionMode = ChecklistExecutionMode.Manual,
                Scope = "General",
                Type = CHECKLIST_TYPE,
                ChangeSet = changeSet,
                Items = new ChecklistItemCollection()
            };
            // The checklist is created with exactly one item.
            checkList.Items.Add(createChecklistItem());
            input.Object = checkList;
            return (Checklist)input.CreateObjectSync().Object;
        }

        /// <summary>
        /// Get a checklist given the Id 
        /// </summary>
        /// <param name="id">Entity Id</param>
        /// <returns>Checklist</returns>
        public static Checklist GetChecklist(long id)
        {
            return (Checklist)new GetObjectByIdInput
            {
                Id = id,
                Type = "Checklist"
            }.GetObjectByIdSync().Instance;
        }
      
        /// <summary>
        /// Gets the checklist versions state.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <returns>Dictionary of checklist versions state.</returns>
        public static Dictionary<int, string> GetChecklistVersionsState(String instanceName)
        {
            Dictionary<int, String> checklistVersions = new Dictionary<int, String>();

            QueryObject queryObject = buildQuery(instanceName);
            ExecuteQueryInput queryInput = new ExecuteQueryInput();
            queryInput.QueryObject = queryObject;
            
            // Only the first table of the result is read. The column order follows the field
            // positions set in buildFieldCollection.
            DataTable queryResult = Utilities.ToDataSet(queryInput.ExecuteQuerySync().NgpDataSet).Tables[0];

            foreach (DataRow row in queryResult.Rows)
            {
                // Index 0 is the version and index 1 is the state. The casts throw if the returned
                // types differ.
                int version = (int) row.ItemArray[0];
                String state = ((UniversalState)row.ItemArray[1]).ToString();

                // Add throws if the same version appears twice, so the query must return one row
                // per version for the given name.
                checklistVersions.Add(version, state);
            }

            return checklistVersions;
        }

        /// <summary>
        /// Builds the query.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <returns>New Query object.</returns>
        private static QueryObject buildQuery(String instanceName)
        {
            QueryObject queryobject = new QueryObject();
            queryobject.EntityTypeName = "Checklist";
            queryobject.Query = new Query();
            queryobject.Query.Relations = new RelationCollection();
            queryobject.Query.EntityFilter = buildEntityFilterCollection(instanceName);

            return queryobject;
        }

        /// <summary>
        /// Builds the entity filter collection.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <returns>New Entity Filter Collection</returns>
        private static EntityFilterCollection buildEntityFilterCollection(String instanceName)
        {
            EntityFilterCollection entityFilterCollection = new EntityFilterCollection();
            EntityFilter entityFilter = new EntityFilter();

            entityFilter.Alias = "Checklist_table";
            entityFilter.EntityType = "Checklist";
            entityFilter.Filter = buildFilterCollection(instanceName);
            entityFilter.Properties = buildFieldCollection();

            entityFilterCollection.Add(entityFilter);
            return entityFilterCollection;
        }

        /// <summary>
        /// Builds the filter collection.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <returns>New Filter Collection</returns>
        private static FilterCollection buildFilterCollection(String instanceName)
        {
            FilterCollection filterCollection = new FilterCollection();
            Filter filter = new Filter();

            /* Filter By Checklist Name */
            filter.Name = "Name";
            filter.Operator = FieldOperator.Equal;
            filter.Value = instanceName;

            filterCollection.Add(filter);

            /* Filter By Checklist  Version - When Version == 0 it's the initial version */
            filter = new Filter();
            filter.Name = "Version";
            filter.Operator = FieldOperator.GreaterThan;
            // Version 0 is the initial version, so it is left out, and only versions created
            // afterwards are returned.
            filter.Value = 0;

            filterCollection.Add(filter);

            // Return the filters collection
            return filterCollection;
        }

        /// <summary>
        /// Builds the field collection.
        /// </summary>
        /// <returns>New Field Collection</returns>
        private static FieldCollection buildFieldCollection()
        {
            FieldCollection fieldCollection = new FieldCollection();
            Field field = new Field();

            field.Name = "Version";
            field.Position = 0;
            // Results are sorted by version in ascending order.
            field.Sort = FieldSort.Ascending;

            fieldCollection.Add(field);

            field = new Field();
            field.Name = "UniversalState";
            // Both fields use position 0, so the column order relies on the order in which they
            // are added: Version first, then UniversalState.
            field.Position = 0;

            fieldCollection.Add(field);

            return fieldCollection;
        }

        /// <summary>
        /// Create Checklist Item.
        /// </summary>
        /// <returns>New Checklist Item.</returns>
        private static ChecklistItem createChecklistItem()
        {
            ChecklistItem item = new ChecklistItem()
            {
                Name = "Item_1",
                TrackingType = TrackingType.Attended,
                ActivityType = ActivityType.Checkbox,
                Order = 1,
            };

            return item;
        }
        

        /// <summary>
        /// Create a number of Checklist Versions for a certain Checklist.
        /// </summary>
        /// <param name="number">The number of versions to create</param>
        /// <param name="checklist">The Checklist</param>
        /// <returns>List of Checklists</returns>
        public static List<Checklist> CreateChecklistVersions(int number, Checklist checklist)
        {
            List<Checklist> checklistVersions = new List<Checklist>();

            // A number of zero or less creates no versions and returns an empty list.
            for (int i =  0; i < number; i++)
            {
                CreateObjectVersionInput createObjectVersionInput = new CreateObjectVersionInput();
                checklist.ChangeSet = CreateChangeSet();

                createObjectVersionInput.Object = checklist;
                // The approval role is taken from the current test context user.
                createObjectVersionInput.ChangeSetItemApprovalRole = BaseContext.UserRole;

                checklistVersions.Add((Checklist)createObjectVersionInput.CreateObjectVersionSync().Object);
            }

            return checklistVersions;
        }

        /// <summary>
        /// Create Lookup table needed for the creation of a checklist.
        /// </summary>
        private static void CreateChecklistType()
        {
            LookupTableScenario.AddLookupTableValues("ChecklistType", new string[] {
               CHECKLIST_TYPE
              });
        }
    }
}
