/*
 * Creates dynamic execution engine actions and action groups for tests, through synchronous
 * service calls whose results replace the local objects. InitializeLiteAction builds an action
 * from the public default fields, compiles and saves it, and can make it effective.
 * InitializeLiteActionGroup creates a group with a four-segment dotted name. The combined methods
 * call both and then link the results through AddActionGroupActionsInput. Further methods add
 * numbered versions to an action and read its versions back into a dictionary keyed by version
 * number. The private static fields keep the last action and group created, across all callers.
 */
using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.OutputObjects;
using Torvonix.Foundation.Common.DynamicExecutionEngine;
using System;
using System.Collections.Generic;
using System.Data;
using Torvonix.TestScenarios;
using Action = Torvonix.Foundation.Common.DynamicExecutionEngine.Action;

namespace Torvonix.Core.PageObjects.Scenarios
{
    public class DEELiteScenarios
    {
        #region Public Fields

        /// <summary>
        /// Fixed once per type load: 9 characters of prefix plus a 6-character GUID prefix, 15 in
        /// all. InitializeLiteAction builds its own name and does not read this field.
        /// </summary>
        public static string actionName = $"e2eAction{Guid.NewGuid().ToString().Substring(0, 6)}";
        public static string actionCode = "// Test code";
        public static string actionValidationCode = "return true;";
        public static string actionDesc = "e2eDescription";
        public static string actionClass = "e2eClassification";

        public static bool actionEnabled = true;

        #endregion

        #region Private Fields

        /// <summary>
        /// Overwritten by every call to InitializeLiteAction or InitializeLiteActionGroup, so
        /// concurrent callers share the same slots.
        /// </summary>
        private static Action action;
        private static ActionGroup actionGroup;

        #endregion

        #region Public Methods

        /// <summary>
        /// Same as passing false: the action is saved but not made effective.
        /// </summary>
        public static Action InitializeLiteAction()
        {
            return InitializeLiteAction(false);
        }

        /// <summary>
        /// Steps run in order: set the fields, compile and save, then make effective if asked. Each
        /// step replaces action with the object the service returns, so the caller receives the
        /// stored state.
        /// </summary>
        public static Action InitializeLiteAction(bool isToMakeEffective)
        {
            action = new Action();

            // "e2eAction" is 9 characters and the GUID prefix adds 8, giving 17.
            action.Name =
                $"e2eAction{Guid.NewGuid().ToString().Substring(0, 8)}"; // Since Action.Name is a shortstring with a MaxLength of 20

            action.Description = actionDesc;
            action.Classification = actionClass;
            action.IsEnabled = actionEnabled;
            action.ActionCode = actionCode;
            action.ValidationCode = actionValidationCode;

            //Compile and save the newly created Action
            action = new CompileAndSaveInput()
            {
                Action = action
            }.CompileAndSaveSync().Action; //Create, compile and save the action

            // Only one action is sent, so Actions[0] is that action in its effective form.
            if (isToMakeEffective)
            {
                action = new MakeActionsEffectiveInput
                {
                    Actions = new ActionCollection { action }
                }.MakeActionsEffectiveSync().Actions[0];
            }

            return action;
        }


        // Creates an ActionGroup so it is easier to test the association between Action and ActionGroups
        public static ActionGroup InitializeLiteActionGroup()
        {
            // "e2eActionGroup" is 14 characters, plus 6 from the GUID, giving 20 for the root
            // segment. Each of the four segments gets its own GUID prefix, so repeated calls
            // produce distinct trees.
            var tgActionGroupRoot = $"e2eActionGroup{Guid.NewGuid().ToString().Substring(0, 6)}";

            var tgActionGroupFirstChild = $"FirstChild{Guid.NewGuid().ToString().Substring(0, 6)}";
            var tgActionGroupSecondChild = $"SecondChild{Guid.NewGuid().ToString().Substring(0, 6)}";
            var tgActionGroupThirdChild = $"ThirdChild{Guid.NewGuid().ToString().Substring(0, 6)}";

            var actionGroupTree = new[] { tgActionGroupRoot, tgActionGroupFirstChild, tgActionGroupSecondChild, tgActionGroupThirdChild };

            actionGroup = new ActionGroup();

            // The result is one name with four dot-separated segments, root first, for example
            // e2eActionGroup… .FirstChild… .SecondChild… .ThirdChild… .
            actionGroup.Name = string.Join(".", actionGroupTree);

            var createActionGroupInput = new CreateActionGroupInput();

            createActionGroupInput.ActionGroup = actionGroup;
            // The group returned by the service replaces the local object, so later association
            // calls work on the created group.
            actionGroup = createActionGroupInput.CreateActionGroupSync().ActionGroup;

            return actionGroup;
        }

        public static ActionGroup InitializeLiteActionGroupWithAction()
        {
            return InitializeLiteActionGroupWithAction(false);
        }

        /// <summary>
        /// The group is created first and then the action. The locals actionGroup and action hide
        /// the static fields of the same names, but the static fields are still set inside the
        /// called methods.
        /// </summary>
        public static ActionGroup InitializeLiteActionGroupWithAction(bool isToMakeActionEffective)
        {
            var actionGroup = InitializeLiteActionGroup();
            // Passing true makes the action effective before it is linked to the group.
            var action = InitializeLiteAction(isToMakeActionEffective);

            var collection = new ActionGroupActionCollection();

            var actionTestGroup = new ActionGroupAction();
            actionTestGroup.Action = action;
            actionTestGroup.ActionGroup = actionGroup;

            collection.Add(actionTestGroup);

            // The method returns the group from the association response, not the group created
            // earlier.
            actionGroup = new AddActionGroupActionsInput()
            {
                ActionGroupActions = collection,
                ActionGroup = actionGroup
            }.AddActionGroupActionsSync().ActionGroup;

            return actionGroup;
        }

        // Creates a Default Action initialized with all the values and associated with two newly created ActionGroups
        public static Action InitializeLiteActionWithActionGroups()
        {
            // Two separate calls create two unrelated trees, each with its own random names.
            var actionGroup = InitializeLiteActionGroup();
            var actionGroup2 = InitializeLiteActionGroup();
            var action = InitializeLiteAction();

            var collectionOne = new ActionGroupActionCollection();
            var collectionTwo = new ActionGroupActionCollection();

            var actionTestGroupOne = new ActionGroupAction();
            actionTestGroupOne.Action = action;
            actionTestGroupOne.ActionGroup = actionGroup;

            collectionOne.Add(actionTestGroupOne);

            var actionTestGroupTwo = new ActionGroupAction();
            actionTestGroupTwo.Action = action;
            actionTestGroupTwo.ActionGroup = actionGroup2;

            collectionTwo.Add(actionTestGroupTwo);

            // One association call per group, because each input takes a single ActionGroup. The
            // first response is discarded.
            new AddActionGroupActionsInput()
            {
                ActionGroupActions = collectionOne,
                ActionGroup = actionGroup
            }.AddActionGroupActionsSync();

            new AddActionGroupActionsInput()
            {
                ActionGroupActions = collectionTwo,
                ActionGroup = actionGroup2
            }.AddActionGroupActionsSync();

            // The action is read again by Id, so the caller gets its stored state after both
            // associations, not the object returned when it was first saved.
            return new GetActionByIdInput
            {
                Id = action.Id
            }.GetActionByIdSync().Action;
        }

        /// <summary>
        /// Each pass reloads the action by Id, so it edits the latest stored state, then saves it
        /// as a new version. With numberOfVersions 3, the code becomes "// e2e new version2", then
        /// 3, then 4, and the Description takes the same numbers "2", "3" and "4". The method
        /// returns the object loaded in the last pass with these edits, not the result of the save.
        /// With 0 it returns the input unchanged.
        /// </summary>
        public static Action createVersionsForAction(Action action, int numberOfVersions)
        {
            for (var i = 0; i < numberOfVersions; i++)
            {
                action = new GetActionByIdInput
                {
                    Id = action.Id
                }.GetActionByIdSync().Action;

                var compileSaveInput = new CompileAndSaveWithNewVersionInput();

                var newVersionId = i + 2;

                action.ActionCode = "// e2e new version" + newVersionId;
                compileSaveInput.Action = action;
                // compileSaveInput.Action is the same object as action, so these assignments also
                // change action.
                compileSaveInput.Action.Description = newVersionId.ToString();
                compileSaveInput.Action.Classification = "e2eClassification";
                compileSaveInput.IgnoreLastServiceId = true;
                compileSaveInput.IsNewVersion = true;

                compileSaveInput.CompileAndSaveWithNewVersionSync();
            }

            return action;
        }

        /// <summary>
        /// Fetches every version of the action as a DataSet and reads only the first table. Columns
        /// are picked by position (0, 2–7 and 10–13), so each index must match the layout the
        /// service returns. The key is the version number as text, and Dictionary.Add throws if two
        /// rows share a version.
        /// </summary>
        public static Dictionary<string, Action> getVersionsForAction(Action currentAction)
        {
            var getActionVersionsInput = new GetActionVersionsAsDataSetInput();
            GetActionVersionsAsDataSetOutput getActionVersionsOutput;

            getActionVersionsInput.Action = currentAction;

            getActionVersionsOutput = getActionVersionsInput.GetActionVersionsAsDataSetSync();

            var ds = getActionVersionsOutput.Actions.ToDataSet();
            Dictionary<string, Action> dict = new Dictionary<string, Action>();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var versionAction = new Action();
                versionAction.Id = (long)row.ItemArray[0];
                versionAction.Name = (string)row.ItemArray[2];
                versionAction.Classification = (string)row.ItemArray[3];
                versionAction.CreatedBy = (string)row.ItemArray[10];
                versionAction.ModifiedBy = (string)row.ItemArray[12];
                versionAction.CreatedOn = (DateTime)row.ItemArray[11];
                versionAction.ModifiedOn = (DateTime)row.ItemArray[13];
                versionAction.Description = (string)row.ItemArray[4];
                versionAction.IsEnabled = (bool)row.ItemArray[5];
                versionAction.Version = (int)row.ItemArray[6];
                versionAction.UniversalState = (Foundation.Common.Base.UniversalState)row.ItemArray[7];

                dict.Add(versionAction.Version.ToString(), versionAction);
            }
            return dict;
        }

        #endregion
    }
}
