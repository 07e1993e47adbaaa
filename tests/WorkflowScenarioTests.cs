/*
 * Integration tests call the scenario helpers that create DEE actions and groups, versioned
 * documents, checklists and queries. They then read the results back through the synchronous input
 * objects to check states, versions, links and owners. Some helpers keep results in static
 * members, such as DeeScenario.deeActions and CheckListScenarios.Rule, and the tests read these
 * after the helper runs. Document versions are read through DocumentVersions, which queries every
 * Document row that shares one definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Torvonix.Core.PageObjects.Scenarios;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.QueryManagement.InputObjects;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;
using Torvonix.TestScenarios;
using Torvonix.TestScenarios.Others;

namespace Torvonix.Core.PageObjects.Tests
{
    /// <summary>
    /// The scenario helpers for DEE actions, change sets, documents, rules and checklists, run
    /// against the application-server stand-in.
    /// </summary>
    [TestClass]
    public class WorkflowScenarioTests
    {
        /// <summary>
        /// Builds a Document query that returns Version and UniversalState for each row whose
        /// DefinitionId matches the given document. It runs the query synchronously and maps each
        /// version number to its state. ToDictionary throws if two rows share a version number.
        /// </summary>
        private static Dictionary<int, UniversalState> DocumentVersions(Document document)
        {
            var query = QueryScenarios.createQueryObject("versions", "Document", new[] { "Version", "UniversalState" });
            query.Query.EntityFilter[0].Filter.Add(new Filter { Name = "DefinitionId", Operator = FieldOperator.Equal, Value = document.DefinitionId });
            var table = new ExecuteQueryInput { QueryObject = query }.ExecuteQuerySync().NgpDataSet.ToDataSet().Tables[0];
            // The casts rely on Version being column 0 and UniversalState column 1, which is the
            // order the fields were requested in.
            return table.Rows.Cast<System.Data.DataRow>().ToDictionary(r => (int)r[0], r => (UniversalState)r[1]);
        }

        [TestMethod]
        public void DeeScenario_InitializeDeeData_SavesAndLinksActionsAgainAndAgain()
        {
            // The returned group name is expected to have four dot-separated segments. The first
            // saved action starts out Created at version 1 and is linked to that group.
            var groupName = DeeScenario.InitializeDeeData(2);
            Assert.AreEqual(4, groupName.Split('.').Length);
            var first = new GetActionByIdInput { Id = DeeScenario.deeActions[0].Id }.GetActionByIdSync().Action;
            Assert.AreEqual(UniversalState.Created, first.UniversalState);
            Assert.AreEqual(1, first.Version);
            CollectionAssert.Contains(first.ActionGroups.Select(g => g.Name).ToList(), groupName);

            // A second call with true must reuse the same actions: the Id and version 1 stay
            // unchanged, every action becomes Effective, and the new group is linked next to the
            // first one.
            var secondGroup = DeeScenario.InitializeDeeData(3, true);
            var resent = new GetActionByIdInput { Id = DeeScenario.deeActions[0].Id }.GetActionByIdSync().Action;
            Assert.AreEqual(first.Id, resent.Id);
            Assert.AreEqual(1, resent.Version);
            Assert.IsTrue(DeeScenario.deeActions.All(a => a.UniversalState == UniversalState.Effective));
            CollectionAssert.AreEquivalent(new[] { groupName, secondGroup }, resent.ActionGroups.Select(g => g.Name).ToArray());

            // Called with 4, the helper is expected to throw IndexOutOfRangeException.
            Assert.ThrowsExactly<IndexOutOfRangeException>(() => DeeScenario.InitializeDeeData(4));
        }

        [TestMethod]
        public void DEELiteScenarios_ActionsAndGroups_AreLinked()
        {
            Assert.AreEqual(UniversalState.Created, DEELiteScenarios.InitializeLiteAction().UniversalState);
            // Passing true gives an Effective action instead of a Created one, and its generated
            // name must fit in 20 characters.
            var effective = DEELiteScenarios.InitializeLiteAction(true);
            Assert.AreEqual(UniversalState.Effective, effective.UniversalState);
            Assert.IsTrue(effective.Name.Length <= 20);

            var group = DEELiteScenarios.InitializeLiteActionGroupWithAction();
            Assert.AreEqual(1, group.Actions.Count);

            var action = DEELiteScenarios.InitializeLiteActionWithActionGroups();
            Assert.AreEqual(2, action.ActionGroups.Count);
            Assert.AreNotEqual(action.ActionGroups[0].Name, action.ActionGroups[1].Name);
        }

        [TestMethod]
        public void DEELiteScenarios_Versions_ComeBackOneRowPerVersion()
        {
            var action = DEELiteScenarios.InitializeLiteAction();
            // The original plus three extra versions makes four rows, keyed by version number as a
            // string, "1" through "4".
            DEELiteScenarios.createVersionsForAction(action, 3);

            var versions = DEELiteScenarios.getVersionsForAction(action);

            CollectionAssert.AreEqual(new[] { "1", "2", "3", "4" }, versions.Keys.ToArray());
            // Version 1 keeps the original Id and description. Later versions use their own number
            // as the description (version 4 has "4"). Each version has a distinct Id, while all
            // versions share the name, the classification and the enabled flag.
            Assert.AreEqual(action.Id, versions["1"].Id);
            Assert.AreEqual("e2eDescription", versions["1"].Description);
            Assert.AreEqual("4", versions["4"].Description);
            Assert.IsTrue(versions.Values.All(v => v.Name == action.Name && v.Classification == "e2eClassification" && v.IsEnabled));
            Assert.AreEqual(BaseContext.UserName, versions["3"].CreatedBy);
            Assert.AreEqual(4, versions.Values.Select(v => v.Id).Distinct().Count());
            // Saving action code that does not compile is expected to throw
            // InvalidOperationException.
            Assert.ThrowsExactly<InvalidOperationException>(() =>
                new CompileAndSaveInput { Action = new Foundation.Common.DynamicExecutionEngine.Action { Name = "broken", ActionCode = "if (x { }" } }.CompileAndSaveSync());
        }

        [TestMethod]
        public void BusinessControlsScenarios_Documents_GetTheirVersionsAndStates()
        {
            var withVersions = BusinessControlsScenarios.CreateDocumentWithVersions();
            CollectionAssert.AreEqual(new[] { 0, 1 }, DocumentVersions(withVersions).Keys.ToArray());

            var single = BusinessControlsScenarios.CreateSingleDocument("Doc", "Ann");
            // The name is the given prefix followed by 32 more characters, so "Doc" gives 35.
            Assert.AreEqual(3 + 32, single.Name.Length);
            Assert.AreEqual("Ann", single.Author);
            Assert.AreEqual(UniversalState.Effective, BusinessControlsScenarios.CreateSingleDocumentEffectiveUniversalState().UniversalState);

            var definition = BusinessControlsScenarios.CreateDefinitionDocument();
            Assert.AreEqual(UniversalState.Created, definition.Entity.UniversalState);
            // A definition document stays Created, and making it Effective is expected to throw
            // InvalidOperationException.
            Assert.ThrowsExactly<InvalidOperationException>(() => definition.SetEffective());

            var allStates = BusinessControlsScenarios.CreateDocumentWithAllUniversalStates();
            // Sorted by version number, each version of this document is expected in a different
            // state.
            CollectionAssert.AreEqual(
                new[] { UniversalState.Created, UniversalState.Draft, UniversalState.Active, UniversalState.Effective, UniversalState.Terminated },
                DocumentVersions(allStates).OrderBy(v => v.Key).Select(v => v.Value).ToArray());
        }

        [TestMethod]
        public void CheckListScenarios_SetupSimpleImmediateCheckListScenario_IsEffectiveAndLockedWhenAsked()
        {
            // By default the checklist ends up Effective and locked by BaseContext.UserName.
            // Passing false keeps it Effective but leaves LockedBy null.
            var locked = CheckListScenarios.SetupSimpleImmediateCheckListScenario();
            Assert.AreEqual(ChecklistExecutionMode.Immediate, locked.ExecutionMode);
            Assert.AreEqual(2, locked.Items.Count);
            Assert.IsTrue(locked.Items.All(i => i.TrackingType == TrackingType.Operator && !i.IsOptional));
            Assert.AreEqual(UniversalState.Effective, locked.UniversalState);
            Assert.AreEqual(BaseContext.UserName, locked.LockedBy);

            var unlocked = CheckListScenarios.SetupSimpleImmediateCheckListScenario(false);
            Assert.AreEqual(UniversalState.Effective, unlocked.UniversalState);
            Assert.IsNull(unlocked.LockedBy);
        }

        [TestMethod]
        public void CheckListScenarios_CreateCheckList_OpensAnInstanceWithRuleFilledItemsCompleted()
        {
            // Only the items at indices 0, 1, 4 and 8 are expected to be Completed when the
            // instance opens. Item 0 refers to the static CheckListScenarios.Rule, and the
            // checklist type must be one of the ChecklistType lookup values.
            var instance = CheckListScenarios.CreateCheckList("param");

            Assert.AreEqual(UniversalState.Effective, instance.Checklist.UniversalState);
            Assert.AreEqual(10, instance.Items.Count);
            CollectionAssert.AreEqual(new[] { 0, 1, 4, 8 },
                Enumerable.Range(0, 10).Where(i => instance.Items[i].SystemState == Foundation.BusinessObjects.ChecklistItemInstanceSystemState.Completed).ToArray());
            Assert.AreEqual(CheckListScenarios.Rule.Id, instance.Items[0].ChecklistItem.Rule.Id);
            Assert.IsTrue(instance.Items.All(i => i.ChecklistItem.Group == null));
            CollectionAssert.Contains(LookupTableScenario.GetLookupTableByName("ChecklistType").Values.Select(v => v.Value).ToList(), instance.Checklist.Type);

            // Passing true puts each item into Group1, Group2 or Group3 in the order listed below
            // and leaves the checklist type unchanged.
            var grouped = CheckListScenarios.CreateCheckList("param", true);
            CollectionAssert.AreEqual(
                new[] { "Group1", "Group1", "Group2", "Group2", "Group1", "Group3", "Group3", "Group3", "Group3", "Group3" },
                grouped.Items.Select(i => i.ChecklistItem.Group).ToArray());
            Assert.AreEqual(instance.Checklist.Type, grouped.Checklist.Type);
        }

        [TestMethod]
        public void CheckListScenarios_CreateSimpleQueryNoErrorIfItExists_ReturnsTheFirstOnTheSecondCall()
        {
            // The Guid makes the name unique, so the first call creates the query. Its filter
            // value is the parameter name with @ in front.
            var name = "Query" + Guid.NewGuid();
            var first = CheckListScenarios.CreateSimpleQueryNoErrorIfItExists("Rule", name, "ruleName");
            Assert.AreEqual(name, first.Name);
            Assert.AreEqual("@ruleName", first.Query.EntityFilter[0].Filter[0].Value);

            // A second call with the same name returns the existing query with the same Id instead
            // of failing.
            Assert.AreEqual(first.Id, CheckListScenarios.CreateSimpleQueryNoErrorIfItExists("Rule", name, "ruleName").Id);
        }
    }
}
