/*
 * Creates an action group tree and attaches up to three predefined actions to it.
 * InitializeDeeData builds four random name segments, creates the group through CreateActionGroup,
 * and then runs CreateActionsForGroup. That method saves each action, optionally makes it
 * effective, and links it to the group one at a time. The group is kept in a static field, and the
 * saved actions are written back into the shared static deeActions array, so state carries over
 * between calls.
 */
using System;
using System.Data;
using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.OutputObjects;
using Torvonix.Foundation.Common.DynamicExecutionEngine;
using Action = Torvonix.Foundation.Common.DynamicExecutionEngine.Action;

namespace Torvonix.Core.PageObjects.Scenarios
{
    public class DeeScenario
    {
        #region Public Fields

        public static string actionName = $"e2eActionName{Guid.NewGuid().ToString("N")}";
        public static string actionCode = "/// this is a comment";
        public static string actionDescription = "e2eDescription";
        public static string actionClassification = "e2eClassification";
        public static bool actionEnabled = true;
        public static int NUMBEROFVERSIONS = 3;
        public static Action action = null;

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds the group most recently created by CreateActionGroup.
        /// </summary>
        private static ActionGroup actionGroupTree;

        /// <summary>
        /// These three actions are templates. CreateActionsForGroup overwrites the slots of
        /// deeActions with the saved objects, but action1 to action3 keep pointing to the original
        /// objects.
        /// </summary>
        public static Action action1 = new Action()
        {
            Name = $"e2eActionName{Guid.NewGuid().ToString("N")}",
            ActionCode = "/// this is a coment",
            Description = "e2eDescription",
            Classification = "e2eClassification",
            IsEnabled = true
        };

        public static Action action2 = new Action()
        {
            Name = $"e2eActionName{Guid.NewGuid().ToString("N")}",
            ActionCode = "/// this is a coment2",
            Description = "e2eDescription2",
            Classification = "e2eClassification2",
            IsEnabled = false
        };

        public static Action action3 = new Action()
        {
            Name = $"e2eActionName{Guid.NewGuid().ToString("N")}",
            ActionCode = "/// this is a coment3",
            Description = "e2eDescription3",
            Classification = "e2eClassification3",
            IsEnabled = true
        };

        /// <summary>
        /// Has three slots, so numberOfActions must be between 0 and 3. A larger value makes
        /// deeActions[i] throw IndexOutOfRangeException.
        /// </summary>
        public static Action[] deeActions = { action1, action2, action3 };

        #endregion

        #region Public Methods

        public static string InitializeDeeData(int numberOfActions)
        {
            return InitializeDeeData(numberOfActions, false);
        }

        /// <summary>
        /// The group is created first, then the actions are saved and linked. The method returns
        /// the full dotted name of the created group.
        /// </summary>
        public static string InitializeDeeData(int numberOfActions, bool isToMakeEffective)
        {
            // The "N" format gives 32 hex digits without hyphens, so each segment is unique for
            // each call.
            var GRP_ROOT = $"e2eRoot{Guid.NewGuid().ToString("N")}";
            var GRP_FIRST_CHILD = $"e2eFirstChild{Guid.NewGuid().ToString("N")}";
            var GRP_POST_CHILD = $"post{Guid.NewGuid().ToString("N")}";
            var GRP_POST_CHILD_2 = $"post{Guid.NewGuid().ToString("N")}";

            var result = CreateActionGroup(new[] { GRP_ROOT, GRP_FIRST_CHILD, GRP_POST_CHILD, GRP_POST_CHILD_2 });
            CreateActionsForGroup(result, numberOfActions, isToMakeEffective);

            return result.Name;
        }

        /// <summary>
        /// The input array gives the segments from the root down. The static actionGroupTree is
        /// replaced twice: first by the new local object, then by the object the service returns.
        /// </summary>
        public static ActionGroup CreateActionGroup(string[] actionGroups)
        {
            var createActionGroupInput = new CreateActionGroupInput();

            actionGroupTree = new ActionGroup();

            // The dot is the hierarchy separator.
            actionGroupTree.Name = string.Join(".", actionGroups);

            createActionGroupInput.ActionGroup = actionGroupTree;

            var output = createActionGroupInput.CreateActionGroupSync();

            actionGroupTree = output.ActionGroup;

            return output.ActionGroup;
        }

        public static void CreateActionsForGroup(ActionGroup actionGroup, int numberOfActions,
            bool isToMakeEffective)
        {
            // One pass per action: save it, make it effective if asked, then associate it with the
            // group. Each pass sends its own single-item collection.
            for (var i = 0; i < numberOfActions; i++)
            {
                var collection = new ActionGroupActionCollection();
                var compileAndSaveInput = new CompileAndSaveInput
                {
                    Action = deeActions[i]
                };

                var compileAndSaveOutput = compileAndSaveInput.CompileAndSaveSync();    //Create, compile and save the action

                // The saved action replaces the template in the shared array, so a later call
                // saves this saved object instead of the original template.
                deeActions[i] = compileAndSaveOutput.Action;

                // Actions that are already effective skip this service call.
                if (isToMakeEffective && deeActions[i].UniversalState != Torvonix.Foundation.Common.Base.UniversalState.Effective)
                {
                    //Make the Action effective
                    deeActions[i] = new MakeActionsEffectiveInput
                    {
                        Actions = new ActionCollection { deeActions[i] }
                    }.MakeActionsEffectiveSync().Actions[0];
                }

                // The link uses compileAndSaveOutput.Action, the object returned by the save. When
                // the action was just made effective, that object is not the same one now stored
                // in deeActions[i].
                var result = new ActionGroupAction
                {
                    Action = compileAndSaveOutput.Action,
                    ActionGroup = actionGroup
                };

                collection.Add(result);

                new AddActionGroupActionsInput
                {
                    ActionGroupActions = collection,
                    ActionGroup = actionGroup
                }.AddActionGroupActionsSync();                                          //Associate the ActionsActionGroups
            }
        }

        #endregion
    }
}
