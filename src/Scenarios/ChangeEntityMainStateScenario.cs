using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessOrchestration.StateModelsManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.StateModelsManagement.OutputObjects;
using TorvonixBusinessOrchestration = Torvonix.Foundation.BusinessOrchestration;
using EntityTypeManagementServices = Torvonix.Foundation.BusinessOrchestration.EntityTypeManagement.InputObjects;
using System;

namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Class that holds all relevant methods that are used to change the main state and transition of an entity instance.
    /// </summary>
    public class ChangeEntityMainStateScenario
    {
        /// <summary>
        /// The name of the state model to be used.
        /// </summary>
        public static string STATE_MODEL_NAME = "Site_E2E_AutoTest_29603010724";

        /// <summary>
        /// One colour per state, in the same order as StateNames; index i of both arrays describes
        /// the same state.
        /// </summary>
        public static string[] StateColors = new string[] { "rgba(255, 153, 153, 1)", "rgba(255, 255, 153, 1)", "rgba(153, 255, 153, 1)", "rgba(153, 255, 255, 1)",
                                                            "rgba(153, 179, 255, 1)", "rgba(230, 153, 255, 1)"};

        public static string[] StateNames = new string[] { "State 1", "State 2", "State 3", "State 4", "State 5", "State 6"};


        /// <summary>
        /// Retrieves the state model with the given name or creates it if it does not exist.
        /// </summary>
        /// <param name="stateModelName">The name of the state model to be used</param>
        /// <param name="entityTypeName">The entity type name of the state model.</param>
        /// <param name="stateModelOutput">The state model whose name matches the one provided in the parameter.</param>
        /// <returns>True if the state model was created, false if an existing one was retrieved.</returns>
        public static Boolean TryCreateStateModel(String stateModelName, String entityTypeName, out StateModel stateModelOutput)
        {
            GetStateModelByNameOutput getStateModelOutput = null;

            // Any failure of the lookup is swallowed, so a missing model leads to creation instead
            // of an error.
            try
            {
                getStateModelOutput = new GetStateModelByNameInput
                {
                    Name = stateModelName
                }.GetStateModelByNameSync();
            }
            catch
            {

            }

            // A lookup that throws, returns nothing, or finds a model bound to a different entity
            // type falls through, and a new model is created under the same name.
            if (getStateModelOutput != null && getStateModelOutput.StateModel.EntityTypeName == entityTypeName)
            {
                stateModelOutput = getStateModelOutput.StateModel;
                return false;
            }


            // One state per name, which is six with the current arrays, matching the fixed indexes
            // used when building transitions.
            StateModelStateCollection stateModelStates = CreateStateModelStateCollection(StateNames.Length);

            StateModel stateModelInstance = new StateModel
            {
                Name = stateModelName,
                Description = $"StateModel_Description_Automatic_Created__{Guid.NewGuid()}",
                States = stateModelStates,
                StateTransitions = CreateStateModelTransitionCollection(5, stateModelStates),
                EntityTypeName = entityTypeName,
            };

            CreateStateModelOutput createStateModelOutput = new CreateStateModelInput
            {
                StateModel = stateModelInstance,
            }.CreateStateModelSync();

            stateModelOutput = createStateModelOutput.StateModel;
            return true;
        }

       

        /// <summary>
        /// Returns a current state that points at the model's "State 1", creating the model and
        /// linking it to the entity type when the model does not exist yet.
        /// </summary>
        public static CurrentEntityState CreateCurrentMainState(string stateModelName, string entityTypeName)
        {
            Boolean stateModelCreated = TryCreateStateModel(stateModelName, entityTypeName, out StateModel stateModelOutput);

            // The model is linked to the entity type only when it was just created; a model that
            // was reused is assumed to be linked already.
            if (stateModelCreated)
            {
                StateModelCollection stateModels = new StateModelCollection { stateModelOutput };

                EntityType entityType = new EntityTypeManagementServices.GetEntityTypeByNameInput
                {
                    Name = entityTypeName
                }.GetEntityTypeByNameSync().EntityType;

                EntityTypeManagementServices.AddEntityTypeStateModelsInput addEntityTypeStateModelsInput = new EntityTypeManagementServices.AddEntityTypeStateModelsInput
                {
                    EntityType = entityType,
                    StateModels = stateModels
                };

                // The link is sent with IgnoreLastServiceId set to true, as is the termination of
                // the state model below.
                addEntityTypeStateModelsInput.IgnoreLastServiceId = true;
                addEntityTypeStateModelsInput.AddEntityTypeStateModelsSync();
            }

            // New entities start in "State 1"; if no state has that name, Find returns null and
            // the entity gets no current state.
            CurrentEntityState currentEntityState = new CurrentEntityState
            {
                CurrentState = stateModelOutput.States.Find(item => item.Name == "State 1"),
                StateModel = stateModelOutput
            };

            return currentEntityState;
        }


        /// <summary>
        /// Method for retrieving a scalar type object by name
        /// </summary>
        /// <param name="scalarTypeName">scalarTypeName</param>
        public static ScalarType GetScalarTypeByName(string scalarTypeName)
        {
            ScalarType scalarType = new EntityTypeManagementServices.GetScalarTypeByNameInput
            {
                Name = scalarTypeName
            }.GetScalarTypeByNameSync().ScalarType;

            return scalarType;
        }

        /// <summary>
        /// Builds the state's "Color" attribute; the scalar type is fetched from the server on
        /// every call.
        /// </summary>
        public static StateModelStateAttribute CreateStateModelAttribute_Color(string colorValue)
        {
            return new StateModelStateAttribute
            {
                Name = "Color",
                Value = colorValue,
                ScalarType = GetScalarTypeByName("Color")
            };
        }

        /// <summary>
        /// Method to create a state's attributes collection for testing
        /// </summary>
        /// <param name="colorValue">Color value for the state.</param>
        /// <returns></returns>
        public static StateModelStateAttributeCollection CreateStateModelStateAttributeCollection(string colorValue)
        {
            //initialize a new State attribute collection to be returned
            StateModelStateAttributeCollection attributeCollection = new StateModelStateAttributeCollection();

            attributeCollection.Add(CreateStateModelAttribute_Color(colorValue));

            return attributeCollection;
        }

        /// <summary>
        /// Method to create a state model's states for testing
        /// </summary>
        /// <param name="index">Index of the state name and color to use.</param>
        /// <returns></returns>
        public static StateModelState CreateStateModelState(int index)
        {
            return new StateModelState
            {
                Name = StateNames[index],
                Description = "State_Description",
                Attributes = CreateStateModelStateAttributeCollection(StateColors[index])
            };
        }

        /// <summary>
        /// Method to create a collection of state model's states from testing
        /// </summary>
        /// <param name="numberOfStates">Number of states to be created, a maximum of six is supported</param>
        /// <returns></returns>
        public static StateModelStateCollection CreateStateModelStateCollection(int numberOfStates)
        {
            // Counts above the number of colours are clamped, e.g. a request for 8 yields 6
            // states. StateNames and StateColors must stay the same length, because both are
            // indexed by the same value.
            numberOfStates = numberOfStates > StateColors.Length ? StateColors.Length : numberOfStates;

            StateModelStateCollection states = new StateModelStateCollection();

            for (int i = 0; i < numberOfStates; i++)
            {
                states.Add(CreateStateModelState(i));
            }

            return states;
        }

        /// <summary>
        /// Method to create a state model's states transitions for testing
        /// </summary>
        /// <param name="fromState">State where the transition begins.</param>
        /// <param name="toState">State where the transition ends.</param>
        /// <param name="reasonLookupTable">Lookup table with the transition reasons, or null.</param>
        /// <returns></returns>
        public static StateModelTransition CreateStateModelTransition(StateModelState fromState, StateModelState toState, LookupTable reasonLookupTable)
        {
            return new StateModelTransition
            {
                Name = $"{fromState.Name} -> {toState.Name}",
                Description = $"{fromState.Name} to {toState.Name}",
                FromState = fromState,
                ToState = toState,
                ReasonDefaultValue = reasonLookupTable != null ? reasonLookupTable.Values[0].Value : null,
                ReasonLookupTable = reasonLookupTable != null ? reasonLookupTable.Name : null
            };
        }


        /// <summary>
        /// numberOfTransitionsPerState is not read; the transition set is fixed. The collection
        /// must hold at least six states, because indexes 0 to 5 are accessed directly.
        /// </summary>
        public static StateModelTransitionCollection CreateStateModelTransitionCollection(int numberOfTransitionsPerState, StateModelStateCollection stateModelStateCollection)
        {
            // A fresh GUID suffix in "N" format (32 hex digits, no dashes) gives every call its
            // own lookup table name, so repeated runs never collide on the table name.
            LookupTable lookupTable = new LookupTable()
            {
                Name = "Transitions" + Guid.NewGuid().ToString("N"),
                Values = new LookupTableValueCollection()
            };

            lookupTable.Values.Add(new LookupTableValue() { Description = "Reason 1 Description", Value = "Reason 1", IsEnabled = true });
            lookupTable.Values.Add(new LookupTableValue() { Description = "Reason 2 Description", Value = "Reason 2", IsEnabled = true });
            lookupTable.Values.Add(new LookupTableValue() { Description = "Reason 3 Description", Value = "Reason 3", IsEnabled = true });
            lookupTable.Values.Add(new LookupTableValue() { Description = "Reason 4 Description", Value = "Reason 4", IsEnabled = true });

            // The lookup table is created on the server before any transition references it by
            // name; transitions built from it carry only its name and first value.
            new TorvonixBusinessOrchestration.TableManagement.InputObjects.CreateLookupTableInput() { LookupTable = lookupTable }.CreateLookupTableSync();

            StateModelTransitionCollection stateModelTransitionCollection = new StateModelTransitionCollection();

            //state 1
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[0], stateModelStateCollection[1], null));
            // Each reason-bearing transition defaults to the first value of this table ("Reason
            // 1"), so the table must keep at least one value before it is passed on.
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[0], stateModelStateCollection[2], null));
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[0], stateModelStateCollection[3], null));
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[0], stateModelStateCollection[4], lookupTable));
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[0], stateModelStateCollection[5], lookupTable));

            //state 2
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[1], stateModelStateCollection[2], null));

            //state 3
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[2], stateModelStateCollection[1], lookupTable));
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[2], stateModelStateCollection[4], null));
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[2], stateModelStateCollection[3], null));

            //state 4
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[3], stateModelStateCollection[0], lookupTable));
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[3], stateModelStateCollection[4], lookupTable));

            //state 5
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[4], stateModelStateCollection[5], null));

            //state 6
            stateModelTransitionCollection.Add(CreateStateModelTransition(stateModelStateCollection[5], stateModelStateCollection[0], lookupTable));

            return stateModelTransitionCollection;
        }

        public static Site CreateSiteEntityInstance(bool isToIncludeStateModel = true)
        {
            TorvonixBusinessOrchestration.GenericServiceManagement.InputObjects.CreateObjectInput createObjectInputForSite = new TorvonixBusinessOrchestration.GenericServiceManagement.InputObjects.CreateObjectInput();

            Site newSite = new Site
            {
                Name = $"Site_Set_Test_{Guid.NewGuid()}",
                Description = "Site_Set_Description",
            };

            // With false the site is created with no current main state.
            if (isToIncludeStateModel)
            {
                // Every site created this way shares the single model named by STATE_MODEL_NAME,
                // which is reused on later runs instead of being rebuilt.
                newSite.CurrentMainState = CreateCurrentMainState(STATE_MODEL_NAME, "Site");
            }

            createObjectInputForSite.Object = newSite;

            
            // The service returns the object it created, which is cast back to Site.
            return (Site)createObjectInputForSite.CreateObjectSync().Object;
        }

        /// <summary>
        /// The entity is terminated before its state model, so nothing still in use refers to the
        /// model when it is removed.
        /// </summary>
        public static void TerminateStateModel(Entity entity, StateModel stateModel)
        {
            new TorvonixBusinessOrchestration.GenericServiceManagement.InputObjects.TerminateObjectInput
            {
                Object = entity
            }.TerminateObjectSync();

            TerminateStateModelInput terminateStateModelInput = new TerminateStateModelInput
            {
                StateModel = stateModel
            };

            terminateStateModelInput.IgnoreLastServiceId = true;

            terminateStateModelInput.TerminateStateModelSync();
        }

        /// <summary>
        /// Loads a Site by id, bringing back one level of its related data.
        /// </summary>
        public static Site RetrieveEntityInstance(long id)
        {
            return (Site)new TorvonixBusinessOrchestration.GenericServiceManagement.InputObjects.GetObjectByIdInput
            {
                //Set the id of the entity to be retrieved
                Id = id,

                Type = "Site",

                //The first level also goes to the collections so this is how many levels of the entity to bring back
                LevelsToLoad = 1
            }.GetObjectByIdSync().Instance;
        }

    }
}
