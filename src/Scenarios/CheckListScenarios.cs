/*
 * Builds checklist test fixtures through the platform's services. Each checklist is created inside
 * a change set, taken through request and approval, set Effective, and then either locked or
 * opened as a checklist instance. CreateCheckList first creates a DEE-backed business rule and
 * settles on a checklist type from the "ChecklistType" lookup table. It then builds ten items that
 * mix ordered, floating, parameterised and rule-bearing entries, and asserts that the first two
 * instance items are completed on open. The static Rule field is shared state that each
 * CreateCheckList call overwrites. CreateSimpleQueryNoErrorIfItExists supplies the query behind
 * one item parameter.
 */
namespace Torvonix.Core.PageObjects.Scenarios
{
    using Torvonix.Foundation.BusinessObjects;
    using Torvonix.Foundation.BusinessObjects.QueryObject;
    using Torvonix.Foundation.BusinessOrchestration.ChecklistManagement.InputObjects;
    using Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects;
    using Torvonix.Foundation.BusinessOrchestration.RuleManagement.InputObjects;
    using Torvonix.Foundation.BusinessOrchestration.SecurityManagement.InputObjects;
    using Torvonix.Foundation.Common;
    using Torvonix.Foundation.Common.Base;
    using Torvonix.Foundation.Common.DynamicExecutionEngine;
    using Torvonix.TestScenarios;
    using Torvonix.TestScenarios.ChangeSetScenario;
    using Torvonix.TestScenarios.Others;
    using Torvonix.TestScenarios.RuleScenario;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using TestScenarios.ChecklistScenario;
    using GenericGetsScenario = Torvonix.TestScenarios.GenericServicesScenario.GenericGetsScenario;
    using Rule = Torvonix.Foundation.BusinessObjects.Rule;

    public static class CheckListScenarios
    {
        /// <summary>
        /// Value that CreateChecklistType adds to the "ChecklistType" lookup table.
        /// </summary>
        public const string CHECKLIST_TYPE = "UXFAB_NA";
        /// <summary>
        /// Holds the rule created by the latest CreateCheckList call, and every rule-bearing item
        /// of that checklist references it. Being static, it is shared by all callers, so a later
        /// or concurrent call replaces the value an earlier caller may still read.
        /// </summary>
        public static Rule Rule;

        /// <summary>
        /// Group names given to checklist items only when CreateCheckList is called with groupItems
        /// set to true.
        /// </summary>
        public const string groupName1 = "Group1";
        public const string groupName2 = "Group2";
        public const string groupName3 = "Group3";

        private static void CreateChecklistType()
        {
            // Adds the single CHECKLIST_TYPE value to the lookup table named "ChecklistType".
            LookupTableScenario.AddLookupTableValues("ChecklistType", new string[] { CHECKLIST_TYPE });
        }

        /// <summary>
        /// Creates an Immediate-mode checklist with two manual-task items in its own change set and
        /// approves that change set. It makes the checklist Effective if approval did not, and by
        /// default locks it. The object returned is always re-read from the server, so it carries
        /// the latest state.
        /// </summary>
        public static Checklist SetupSimpleImmediateCheckListScenario(bool locked = true)
        {
            var checklist = new Checklist();
            // Utilities.GetUniqueKey gives each call its own checklist name, so repeated calls do
            // not create duplicate names.
            checklist.Name = string.Format("CL_{0}", Utilities.GetUniqueKey());
            checklist.Scope = "General";
            checklist.Type = "Equipment";
            checklist.ExecutionMode = ChecklistExecutionMode.Immediate;

            // MakeEffectiveOnApproval is false, so approval alone may leave the checklist
            // non-effective; the check further down covers that case. The approval role is the
            // current user's role, which lets the same user approve it below.
            var changeSetScenario = new ChangeSetBOScenario() { UseNameGenerator = true, ChangeSet = { MakeEffectiveOnApproval = false, ApprovalRole = SecurityScenario.GetRole(BaseContext.UserRole) } };
            changeSetScenario.Setup();
            var changeSet = changeSetScenario.ChangeSet;

            // Tying the checklist to this change set puts it under the approval requested below.
            checklist.ChangeSet = changeSet;
            checklist.Items = new ChecklistItemCollection {
                ChecklistVersionReUseObjectsScenario.CreateChecklistItemManualTask(true),
                ChecklistVersionReUseObjectsScenario.CreateChecklistItemManualTask(true, true, null)
            };

            // Only the first item receives an explicit order; the second keeps whatever order its
            // factory gave it.
            checklist.Items[0].Order = 1;

            var createInput = new CreateObjectInput() { Object = checklist };
            // The created object replaces the local one because the server's copy carries the Id
            // used by every later lookup.
            checklist = createInput.CreateObjectSync().Object as Checklist;

            // Approval must come after the request; calling ApproveChangeSet first would have no
            // pending request to act on.
            changeSetScenario.RequestApproval();
            changeSetScenario.ApproveChangeSet();
            // Re-reads the checklist because approval changes its state on the server, and the
            // local copy would still show the old UniversalState.
            checklist = GenericGetsScenario.GetObjectById<Checklist>(checklist.Id);

            // Sets the version Effective only when it is not already Effective.
            if (checklist.UniversalState != UniversalState.Effective)
            {
                var setEffectiveInput = new SetObjectVersionEffectiveInput() { Object = checklist };
                setEffectiveInput.SetObjectVersionEffectiveSync();
            }
            // Re-reads again so the returned object reflects any state change made by the step
            // above.
            checklist = GenericGetsScenario.GetObjectById<Checklist>(checklist.Id);

            // The lock is applied to the Effective version, and the checklist is re-read so the
            // returned object shows it as locked.
            if (locked)
            {
                var lockInput = new LockObjectsInput() { Objects = new Collection<object>() { checklist } };
                lockInput.LockObjectsSync();
                checklist = GenericGetsScenario.GetObjectById<Checklist>(checklist.Id);
            }
            return checklist;
        }
        /// <summary>
        /// Creates a rule, a change set and a ten-item checklist. After approval it makes the
        /// checklist Effective and opens an instance of it. queryParameterName names the input
        /// parameter of the query used by the query-sourced item parameter. groupItems spreads the
        /// items over three groups. The method asserts that instance items 0 and 1 are Completed,
        /// so a failure surfaces as an assertion exception instead of a returned instance.
        /// </summary>
        public static ChecklistInstance CreateCheckList(string queryParameterName, bool groupItems = false)
        {
            // Upper bound of the paramLong range. With an Exclusive range from 0 to 100, the
            // default of 75 lies inside it.
            var limit = 100;
            ChecklistItemParameterCollection parameters = null;
            ChecklistItemParameterCollection floatingParameters = null;
            ChecklistItemParameterCollection floatingParameters2 = null;
            // The DEE rule is created first because the business rule below refers to it by its
            // Name.
            var ruleDee = RuleBOScenario.DEE_SimpleDeeRule_Create();
            ChangeSetBOScenario changeSetScenario = null;
            // Clearing Rule first means that, if CreateRuleSync throws, the field holds null
            // rather than the previous call's rule.
            Rule = null;
            var input = new CreateRuleInput();
            input.Rule = new Rule()
            {
                Name = "Rule" + Utilities.NewGuid(),
                Description = "EvaluateDeeRule Description",
                Type = RuleType.BusinessLogic,
                Scope = "General",
                DEERule = ruleDee.Name
            };

            Rule = input.CreateRuleSync().Rule;

            // This GUID-based name is used only when the lookup table has no values; in that case
            // it is added to the table as an enabled value.
            var checklistType = "ChecklistType " + Utilities.NewGuid();

            var checklistTypes = LookupTableScenario.GetLookupTableByName("ChecklistType");
            // When the table already has values, the first one is reused and nothing is added.
            if (checklistTypes.Values.Count > 0)
            {
                checklistType = checklistTypes.Values[0].Value;
            }
            else
            {
                var lookupTableValue = new LookupTableValue();
                lookupTableValue.IsEnabled = true;
                lookupTableValue.Value = checklistType;

                LookupTableScenario.AddLookupTableValues(checklistTypes, new LookupTableValueCollection() { lookupTableValue });
            }
            // Each item name is this name plus a suffix, for example checklistName + "7_Floating",
            // so item names stay unique per checklist.
            var checklistName = "Checklist_" + Utilities.NewGuid();

            #region Create Lookup Table

            // A second change set pattern: approval is not tied to becoming Effective, and the
            // approver role is looked up by the current user's role name.
            changeSetScenario = new ChangeSetBOScenario();
            changeSetScenario.ChangeSet.MakeEffectiveOnApproval = false;
            changeSetScenario.ChangeSet.ApprovalRole = new GetRoleByNameInput() { Name = BaseContext.UserRole }.GetRoleByNameSync().Role;
            changeSetScenario.Setup();

            // A single List parameter. The same collection instance is assigned to two items
            // (suffixes "6" and "8_Floating"), so changing it affects both.
            parameters = new ChecklistItemParameterCollection
            {
                new ChecklistItemParameter
                {
                    Name = "Param1" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.List,
                    DisplayOrder = 1
                }
            };

            // Six parameters of different types with display orders 1 through 6. The GUID suffixes
            // make each name distinct across calls, and the name prefixes skip Param5.
            floatingParameters = new ChecklistItemParameterCollection
            {
                new ChecklistItemParameter
                {
                    Name = "Param1" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.List,
                    DisplayOrder = 1
                },
                new ChecklistItemParameter
                {
                    Name = "Param2" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.DateTimePicker,
                    DisplayOrder = 2
                },
                new ChecklistItemParameter
                {
                    Name = "Param3" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.Decimal,
                    DisplayOrder = 3
                },
                new ChecklistItemParameter
                {
                    Name = "Param4" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.Email,
                    DisplayOrder = 4
                },
                new ChecklistItemParameter
                {
                    Name = "Param6" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.Time,
                    DateTimePickerMode = DateTimePickerMode.Time,
                    DisplayOrder = 5
                },
                new ChecklistItemParameter
                {
                    Name = "Param7" + Guid.NewGuid().ToString(),
                    Type = ChecklistItemParameterType.Password,
                    DisplayOrder = 6
                }
            };

            // Three parameters with fixed names: a list sourced from the "ChecklistType" table, an
            // optional Decimal limited to the exclusive range 0 to limit, and a required parameter
            // whose values come from the query built or fetched by
            // CreateSimpleQueryNoErrorIfItExists.
            floatingParameters2 = new ChecklistItemParameterCollection
            {
                new ChecklistItemParameter()
                {
                    // Refers to the same "ChecklistType" table read above, which by this point
                    // holds at least one value.
                    Name = "paramLookupTable",
                    DefaultValue = "Generic",
                    Description = "paramLookupTable description",
                    DisplayOrder = 1,
                    Type = ChecklistItemParameterType.List,
                    DocumentationURL = "doc url 2",
                    Format = "",
                    Source = ChecklistItemParameterSource.Table,
                    IsOptional = false,
                    LookupTable = "ChecklistType"
                },
                new ChecklistItemParameter()
                {
                    Name = "paramLong",
                    DefaultValue = 75,
                    Description = "paramA description",
                    DisplayOrder = 2,
                    DocumentationURL = "doc url",
                    Format = "",
                    IsOptional = true,
                    LowerRangeValue = 0,
                    RangeType = RangeType.Exclusive,
                    Type = ChecklistItemParameterType.Decimal,
                    UpperRangeValue = limit
                },
                new ChecklistItemParameter()
                {
                    Name = "paramQuery",
                    Description = "paramQuery description",
                    DisplayOrder = 3,
                    DocumentationURL = "doc url 3",
                    Source = ChecklistItemParameterSource.Query,
                    IsOptional = false,
                    Query = CreateSimpleQueryNoErrorIfItExists("Rule", "E2ERuleDefaultQuery1", queryParameterName)
                }
            };

            #endregion Create Lookup Table

            #region Create Checklist

            // Five items are ordered 1 to 5 (suffixes 1, 2, 4, 5 and 6). The five floating items
            // have a null Order, and two of them are optional. The item with suffix 3 is a
            // Signature item whose role is the current user's role, with self-signing allowed.
            var newChecklist = new Checklist()
            {
                Name = checklistName,
                Description = Utilities.NewGuid(),
                Scope = "General",
                ChangeSet = changeSetScenario.ChangeSet,
                Items = new ChecklistItemCollection()
                {
                    new ChecklistItem()
                    {
                        // Items at indexes 0 and 1 are both Value activities bound to Rule; these
                        // are the two items asserted as Completed after the instance opens.
                        Name = checklistName + "1",
                        Order = 1,
                        IsFloating = false,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.Value,
                        Rule = Rule,
                        DocumentationURL = "https://www.google.com"
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "2",
                        Order = 2,
                        IsFloating = false,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.Value,
                        Rule = Rule
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "3",
                        Order = null,
                        IsFloating = true,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.Signature,
                        Rule = Rule,
                        SignatureAllowSelf = true,
                        SignatureRole = new GetRoleByNameInput() { Name = BaseContext.UserRole }.GetRoleByNameSync().Role
                    },
                   new ChecklistItem()
                    {
                        Name = checklistName + "4",
                        Order = 3,
                        IsFloating = false,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.None,
                        Rule = Rule,
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "5",
                        Order = 4,
                        IsFloating = false,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.Value,
                        Rule = Rule,
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "6",
                        Order = 5,
                        IsFloating = false,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.None,
                        ChecklistItemParameters = parameters
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "7_Floating",
                        Order = null,
                        IsFloating = true,
                        IsOptional = false,
                        TrackingType = TrackingType.Operator,
                        ActivityType = ActivityType.None,
                        ChecklistItemParameters = floatingParameters
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "8_Floating",
                        Order = null,
                        IsFloating = true,
                        IsOptional = false,
                        TrackingType = TrackingType.System,
                        ActivityType = ActivityType.None,
                        ChecklistItemParameters = parameters
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "9_Floating",
                        Order = null,
                        IsFloating = true,
                        IsOptional = true,
                        TrackingType = TrackingType.System,
                        ActivityType = ActivityType.Check,
                        Rule = Rule
                    },
                    new ChecklistItem()
                    {
                        Name = checklistName + "10_Floating",
                        Order = null,
                        IsFloating = true,
                        IsOptional = true,
                        TrackingType = TrackingType.System,
                        ActivityType = ActivityType.None,
                        ChecklistItemParameters = floatingParameters2
                    }
                }
            };

            // Groups are assigned by list index, so reordering the initializer above changes which
            // items share a group.
            if (groupItems)
            {
                for (int i = 0; i < newChecklist.Items.Count; i++)
                {
                    // Indexes 0, 1 and 4 (suffixes 1, 2 and 5) go to Group1, indexes 2 and 3
                    // (suffixes 3 and 4) go to Group2, and indexes 5 to 9 go to Group3. For
                    // example, index 6, "7_Floating", lands in Group3.
                    if (i == 0 || i == 1 || i == 4)
                    {
                        newChecklist.Items[i].Group = groupName1;
                    }
                    else if (i == 2 || i == 3)
                    {
                        newChecklist.Items[i].Group = groupName2;
                    }
                    else
                    {
                        newChecklist.Items[i].Group = groupName3;
                    }

                }
            }
            newChecklist.Type = checklistType;
            // The version is created with the change set's approval role name as the item approval
            // role, and the server's copy replaces the local one so its Id is available.
            var ciInput = new CreateObjectVersionInput() { Object = newChecklist, ChangeSetItemApprovalRole = changeSetScenario.ChangeSet.ApprovalRole.Name };
            newChecklist = ciInput.CreateObjectVersionSync().Object as Checklist;

            #endregion Create Checklist

            #region Make Effective

            // ApproveChangeSet is called here with true, unlike the parameterless call in
            // SetupSimpleImmediateCheckListScenario.
            changeSetScenario.RequestApproval();
            changeSetScenario.ApproveChangeSet(true);

            // After approval the checklist is re-read and set Effective without first checking its
            // state, then re-read again so the instance is opened from the current version.
            newChecklist = GenericGetsScenario.GetObjectById<Checklist>(newChecklist.Id);
            var effectiveInput = new SetObjectVersionEffectiveInput() { Object = newChecklist };
            effectiveInput.SetObjectVersionEffectiveSync();

            newChecklist = GenericGetsScenario.GetObjectById<Checklist>(newChecklist.Id);

            #endregion Make Effective

            #region Execute Checklist

            // Opening the instance needs the Effective checklist; the instance's Items list is
            // indexed in the same positions the assertions below use.
            var checklistInstance = new OpenChecklistInstanceInput()
            {
                Checklist = newChecklist
            }.OpenChecklistInstanceSync().ChecklistInstance;

            // MSTest assertions; a false condition throws and stops the method before the instance
            // is returned.
            Microsoft.VisualStudio.TestTools.UnitTesting.Assert.IsTrue(checklistInstance.Items[0].SystemState == ChecklistItemInstanceSystemState.Completed, "Automatic Item was not completed");
            Microsoft.VisualStudio.TestTools.UnitTesting.Assert.IsTrue(checklistInstance.Items[1].SystemState == ChecklistItemInstanceSystemState.Completed, "Automatic Item was not completed");

            #endregion Execute Checklist

            return checklistInstance;
        }
        /// <summary>
        /// Returns the query named queryName if a lookup by name succeeds; any exception from the
        /// lookup is taken to mean it does not exist, and a new query is built under queryName,
        /// so later calls find it by name.
        /// </summary>
        public static QueryObject CreateSimpleQueryNoErrorIfItExists(string entityTypeName, string queryName, string queryParameterName)
        {
            // An empty QueryObject is created first because the lookup by name takes it as the
            // Type argument.
            var simpleQuery = new QueryObject();
            try
            {
                var getQueryInput = new GetObjectByNameInput()
                {
                    Type = simpleQuery,
                    Name = queryName
                };
                // A successful lookup returns at once. The as cast yields null if the instance
                // found is not a QueryObject.
                return getQueryInput.GetObjectByNameSync().Instance as QueryObject;
            }
            catch
            {
                // Selects the Name field of entityTypeName under the alias "myEntity", sorted
                // ascending. The filter keeps only rows whose Name equals the query parameter.
                var entityFilter = new EntityFilter()
                {
                    Alias = "myEntity",
                    EntityType = entityTypeName,
                    Properties = new FieldCollection
                    {
                        new Field
                        {
                            Name = "Name",
                            Position = 1,
                            Sort = FieldSort.Ascending
                        }
                    },
                    Filter = new FilterCollection
                    {
                        new Filter()
                        {
                            // The filter value "@" plus queryParameterName binds to the parameter
                            // declared below. For example, queryParameterName "p" gives the value
                            // "@p", which matches a parameter named "p".
                            Name = "Name" ,
                            Operator = FieldOperator.Equal,
                            Value =  $"@{ queryParameterName }",
                            LogicalOperator = LogicalOperator.And
                        }
                    }
                };

                var query = new EntityFilterCollection { entityFilter };

                // The single required string input. Its Name must equal queryParameterName, or the
                // filter's "@" reference has nothing to bind to.
                var queryParams = new QueryParameterCollection
                {
                    new QueryParameter()
                    {
                        Name = queryParameterName,
                        Direction = ParameterDirection.Input,
                        IsOptional = false,
                        Type = new ScalarType()
                        {
                            NativeType = "string"
                        }
                    }
                };

                // A fresh QueryObject replaces the one used only as the lookup type.
                simpleQuery = new QueryObject();
                simpleQuery.EntityTypeName = entityTypeName;
                simpleQuery.Name = queryName;
                simpleQuery.Query = new Query()
                {
                    EntityFilter = query,
                    QueryParameters = queryParams
                };

                var createInput = new CreateObjectInput() { Object = simpleQuery };
                // The object returned by the server, with its Id, is what the caller receives.
                simpleQuery = createInput.CreateObjectSync().Object as QueryObject;
            }
            // Reached only through the catch path, since a successful lookup returns inside the
            // try.
            return simpleQuery;
        }
    }
}
