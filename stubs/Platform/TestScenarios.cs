// Stand-in for the platform's test-scenario library (Torvonix.TestScenarios.*): helpers that build
// data on the application server, here through the in-memory server of AppServer.cs.
using System;
using System.Data;
using System.Linq;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessOrchestration;
using Torvonix.Foundation.BusinessOrchestration.EntityTypeManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.SecurityManagement.InputObjects;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;
using Torvonix.Foundation.Security;
using DeeAction = Torvonix.Foundation.Common.DynamicExecutionEngine.Action;

namespace Torvonix.TestScenarios
{
    public static class Utilities
    {
        private static long counter;

        /// <summary>
        /// A key no other call of this run returns.
        /// </summary>
        public static string GetUniqueKey() => $"{DateTime.Now:yyyyMMddHHmmss}{System.Threading.Interlocked.Increment(ref counter)}";

        public static string NewGuid() => Guid.NewGuid().ToString();

        public static ScalarType GetScalarTypeByName(string name) => new GetScalarTypeByNameInput { Name = name }.GetScalarTypeByNameSync().ScalarType;

        /// <summary>
        /// The server's table data as a DataSet of one table.
        /// </summary>
        public static DataSet ToDataSet(this NgpDataSet ngpDataSet)
        {
            var table = new DataTable("Table");
            foreach (var column in ngpDataSet.Columns)
            {
                table.Columns.Add(column.Key, column.Value);
            }

            foreach (var row in ngpDataSet.Rows)
            {
                table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
            }

            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }

    public static class SecurityScenario
    {
        public static Role GetRole(string name) => new GetRoleByNameInput { Name = name }.GetRoleByNameSync().Role;
    }

    public static class EntityTypeScenario
    {
        public static EntityType GetEntityTypeByName(string name) => new GetEntityTypeByNameInput { Name = name }.GetEntityTypeByNameSync().EntityType;
    }
}

namespace Torvonix.TestScenarios.GenericServicesScenario
{
    public static class GenericGetsScenario
    {
        public static T GetObjectById<T>(long id) => (T)new GetObjectByIdInput { Id = id, Type = typeof(T).Name }.GetObjectByIdSync().Instance;
    }
}

namespace Torvonix.TestScenarios.Others
{
    public static class LookupTableScenario
    {
        public static LookupTable GetLookupTableByName(string name) => AppServer.Copy(AppServer.StoredByName<LookupTable>(name));

        /// <summary>
        /// Adds the values the table lacks, creating the table when it doesn't exist.
        /// </summary>
        public static LookupTable AddLookupTableValues(string name, string[] values)
        {
            LookupTable table;
            try
            {
                table = GetLookupTableByName(name);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                table = AppServer.Create(new LookupTable { Name = name });
            }

            var collection = new LookupTableValueCollection();
            collection.AddRange(values.Select(v => new LookupTableValue { Value = v, IsEnabled = true }));
            return AddLookupTableValues(table, collection);
        }

        public static LookupTable AddLookupTableValues(LookupTable table, LookupTableValueCollection values) =>
            AppServer.Update(AppServer.Stored<LookupTable>(table.Id), t =>
                t.Values.AddRange(values.Where(v => !t.Values.Any(w => w.Value == v.Value))));
    }

    /// <summary>
    /// A document under a change set, and its life cycle: SetActive makes a draft of it,
    /// approval of its change set makes it active, SetEffective then makes it effective.
    /// </summary>
    public class DocumentBOScenario
    {
        public Document Entity { get; set; } = new Document();

        public ChangeSet ChangeSet { get; set; }

        public void Setup()
        {
            Entity.ChangeSet = ChangeSet ?? Entity.ChangeSet;
            Entity = (Document)new CreateObjectInput { Object = Entity }.CreateObjectSync().Object;
        }

        public void SetActive()
        {
            var stored = AppServer.Stored<Document>(Entity.Id);
            if (stored.UniversalState != UniversalState.Created)
            {
                throw new InvalidOperationException($"{stored.Name} is {stored.UniversalState}: only a new version can be activated");
            }

            Entity = AppServer.SetState(stored, UniversalState.Draft);
        }

        public void SetEffective() => Entity = (Document)new SetObjectVersionEffectiveInput { Object = Entity }.SetObjectVersionEffectiveSync().Object;

        public void Terminate() => Entity = (Document)new TerminateObjectInput { Object = Entity }.TerminateObjectSync().Object;
    }
}

namespace Torvonix.TestScenarios.ChangeSetScenario
{
    public class ChangeSetBOScenario
    {
        public ChangeSet ChangeSet { get; set; } = new ChangeSet { Type = "General" };

        /// <summary>
        /// Gives the change set a generated name at Setup; one without a name gets one too.
        /// </summary>
        public bool UseNameGenerator { get; set; }

        public void Setup()
        {
            if (UseNameGenerator || string.IsNullOrWhiteSpace(ChangeSet.Name))
            {
                ChangeSet.Name = $"ChangeSet_{Utilities.GetUniqueKey()}";
            }

            ChangeSet = (ChangeSet)new CreateObjectInput { Object = ChangeSet }.CreateObjectSync().Object;
        }

        public void RequestApproval() => AppServer.RequestApproval(ChangeSet);

        /// <summary>
        /// Approves the change set; its items become effective when asked here or when the change
        /// set makes them effective on approval.
        /// </summary>
        public void ApproveChangeSet(bool makeItemsEffective = false) => ChangeSet = AppServer.Approve(ChangeSet, makeItemsEffective);
    }
}

namespace Torvonix.TestScenarios.RuleScenario
{
    using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.InputObjects;

    public static class RuleBOScenario
    {
        /// <summary>
        /// Compiles and saves a DEE action that a business rule can run, and makes it effective.
        /// </summary>
        public static DeeAction DEE_SimpleDeeRule_Create()
        {
            var action = new CompileAndSaveInput
            {
                Action = new DeeAction
                {
                    Name = $"DEE_SimpleRule_{Utilities.GetUniqueKey()}",
                    Classification = "Rules",
                    ActionCode = "return true;",
                    IsEnabled = true
                }
            }.CompileAndSaveSync().Action;
            return new MakeActionsEffectiveInput { Actions = new Foundation.Common.DynamicExecutionEngine.ActionCollection { action } }.MakeActionsEffectiveSync().Actions[0];
        }
    }
}

namespace Torvonix.TestScenarios.ChecklistScenario
{
    public static class ChecklistVersionReUseObjectsScenario
    {
        /// <summary>
        /// An operator's manual task: a checkbox item, optional unless required.
        /// </summary>
        public static ChecklistItem CreateChecklistItemManualTask(bool isRequired, bool isFloating = false, Foundation.BusinessObjects.Rule rule = null) => new ChecklistItem
        {
            Name = $"ManualTask_{Utilities.GetUniqueKey()}",
            IsOptional = !isRequired,
            IsFloating = isFloating,
            TrackingType = TrackingType.Operator,
            ActivityType = ActivityType.Checkbox,
            Rule = rule
        };
    }
}
