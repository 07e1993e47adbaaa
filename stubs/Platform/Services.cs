// Stand-in for the platform client library's service calls: each XxxSync() of an input object
// does its work on the in-memory application server of AppServer.cs.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;
using Torvonix.Foundation.Common.DynamicExecutionEngine;
using Torvonix.Foundation.Security;
using DeeAction = Torvonix.Foundation.Common.DynamicExecutionEngine.Action;

namespace Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.OutputObjects
{
    public class CreateObjectOutput
    {
        public object Object { get; set; }
    }

    public class ObjectOutput
    {
        public object Object { get; set; }

        public object Instance { get; set; }
    }

    public class LockObjectsOutput
    {
        public Collection<object> Objects { get; set; }
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects
{
    using Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.OutputObjects;

    public class CreateObjectInput : BaseInput
    {
        public object Object { get; set; }

        public CreateObjectOutput CreateObjectSync() => new CreateObjectOutput { Object = AppServer.Create((Entity)Object) };
    }

    public class GetObjectByIdInput : BaseInput
    {
        public long Id { get; set; }

        public string Type { get; set; }

        public int LevelsToLoad { get; set; }

        public ObjectOutput GetObjectByIdSync() => new ObjectOutput { Instance = AppServer.Copy(AppServer.Stored<Entity>(Id, Type)) };
    }

    public class GetObjectByNameInput : BaseInput
    {
        public string Name { get; set; }

        /// <summary>
        /// An instance of the type to look for.
        /// </summary>
        public object Type { get; set; }

        public ObjectOutput GetObjectByNameSync() => new ObjectOutput { Instance = AppServer.Copy(AppServer.StoredByName<Entity>(Name, Type.GetType().Name)) };
    }

    public class TerminateObjectInput : BaseInput
    {
        public object Object { get; set; }

        public ObjectOutput TerminateObjectSync() => new ObjectOutput { Object = AppServer.SetState((Entity)Object, UniversalState.Terminated) };
    }

    public class CreateObjectVersionInput : BaseInput
    {
        public object Object { get; set; }

        public string ChangeSetItemApprovalRole { get; set; }

        public ObjectOutput CreateObjectVersionSync() => new ObjectOutput { Object = AppServer.Create((EntityVersion)Object, ChangeSetItemApprovalRole) };
    }

    public class SetObjectVersionEffectiveInput : BaseInput
    {
        public object Object { get; set; }

        public ObjectOutput SetObjectVersionEffectiveSync() => new ObjectOutput { Object = AppServer.SetEffective((EntityVersion)Object) };
    }

    public class LockObjectsInput : BaseInput
    {
        public Collection<object> Objects { get; set; }

        public LockObjectsOutput LockObjectsSync() =>
            new LockObjectsOutput { Objects = new Collection<object>(Objects.Select(o => (object)AppServer.Lock((Entity)o)).ToList()) };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.QueryManagement.InputObjects
{
    public class ExecuteQueryOutput
    {
        public NgpDataSet NgpDataSet { get; set; }
    }

    public class ExecuteQueryInput : BaseInput
    {
        public QueryObject QueryObject { get; set; }

        public ExecuteQueryOutput ExecuteQuerySync() => new ExecuteQueryOutput { NgpDataSet = AppServer.ExecuteQuery(QueryObject) };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.SecurityManagement.InputObjects
{
    public class RoleOutput
    {
        public Role Role { get; set; }
    }

    public class GetRoleByNameInput : BaseInput
    {
        public string Name { get; set; }

        public RoleOutput GetRoleByNameSync() => new RoleOutput { Role = AppServer.GetRole(Name) };
    }

    public class CreateRoleInput : BaseInput
    {
        public Role Role { get; set; }

        public RoleOutput CreateRoleSync() => new RoleOutput { Role = AppServer.GetRole(AppServer.Create(new Role { Name = Role.Name, Description = Role.Description }).Name) };
    }

    public class GetUserByUserAccountOutput
    {
        public User User { get; set; }
    }

    public class GetUserByUserAccountInput : BaseInput
    {
        public string UserAccount { get; set; }

        public GetUserByUserAccountOutput GetUserByUserAccountSync() => new GetUserByUserAccountOutput { User = AppServer.GetUser(UserAccount) };
    }

    public class AddUsersToRoleInput : BaseInput
    {
        public Role Role { get; set; }

        public UserCollection Users { get; set; }

        public RoleOutput AddUsersToRoleSync() => new RoleOutput { Role = AppServer.AddUsersToRole(Role, Users) };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.ConfigurationManagement.InputObjects
{
    using System.Collections.Generic;

    /// <summary>
    /// A configuration entry of the server.
    /// </summary>
    public class Config
    {
        public string Path { get; set; }

        public object Value { get; set; }
    }

    public class GetConfigByPathOutput
    {
        public Config Config { get; set; }
    }

    public class GetConfigByPathInput : BaseInput
    {
        public string Path { get; set; }

        public GetConfigByPathOutput GetConfigByPathSync() => new GetConfigByPathOutput
        {
            Config = new Config
            {
                Path = Path,
                Value = System.Environment.ExpandEnvironmentVariables((string)AppServer.Data["configuration"][Path ?? ""] ?? throw new KeyNotFoundException($"Configuration entry '{Path}' does not exist"))
            }
        };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.EntityTypeManagement.InputObjects
{
    using System;

    public class EntityTypeOutput
    {
        public EntityType EntityType { get; set; }
    }

    public class GetEntityTypeByNameInput : BaseInput
    {
        public string Name { get; set; }

        public EntityTypeOutput GetEntityTypeByNameSync() => new EntityTypeOutput { EntityType = AppServer.Copy(AppServer.StoredByName<EntityType>(Name)) };
    }

    public class GetScalarTypeByNameOutput
    {
        public ScalarType ScalarType { get; set; }
    }

    public class GetScalarTypeByNameInput : BaseInput
    {
        public string Name { get; set; }

        public GetScalarTypeByNameOutput GetScalarTypeByNameSync() => new GetScalarTypeByNameOutput { ScalarType = AppServer.Copy(AppServer.StoredByName<ScalarType>(Name)) };
    }

    public class AddEntityTypeStateModelsInput : BaseInput
    {
        public EntityType EntityType { get; set; }

        public StateModelCollection StateModels { get; set; }

        public EntityTypeOutput AddEntityTypeStateModelsSync() => new EntityTypeOutput
        {
            EntityType = AppServer.Update(AppServer.Stored<EntityType>(EntityType.Id), e =>
                e.StateModels.AddRange(StateModels.Where(m => !e.StateModels.Any(s => s.Id == m.Id)).Select(m => AppServer.Copy(AppServer.Stored<StateModel>(m.Id)))))
        };
    }

    /// <summary>
    /// Adds fields to an entity type; they have no storage until its schema is generated again.
    /// </summary>
    public class AddEntityTypePropertiesInput : BaseInput
    {
        public EntityType EntityType { get; set; }

        public EntityTypePropertyCollection EntityTypeProperties { get; set; }

        public EntityTypeOutput AddEntityTypePropertiesSync() => new EntityTypeOutput
        {
            EntityType = AppServer.Update(AppServer.Stored<EntityType>(EntityType.Id), e =>
            {
                var taken = EntityTypeProperties.FirstOrDefault(p => e.Properties.Any(q => q.Name == p.Name));
                if (taken != null)
                {
                    throw new InvalidOperationException($"{e.Name} already has the field '{taken.Name}'");
                }

                e.Properties.AddRange(EntityTypeProperties);
                e.IsSchemaGenerated = false;
            })
        };
    }

    public class GenerateEntityTypeDBSchemaInput : BaseInput
    {
        public EntityType EntityType { get; set; }

        public EntityTypeOutput GenerateEntityTypeDBSchemaSync() => new EntityTypeOutput
        {
            EntityType = AppServer.Update(AppServer.Stored<EntityType>(EntityType.Id), e => e.IsSchemaGenerated = true)
        };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.StateModelsManagement.OutputObjects
{
    public class GetStateModelByNameOutput
    {
        public StateModel StateModel { get; set; }
    }

    public class CreateStateModelOutput
    {
        public StateModel StateModel { get; set; }
    }

    public class TerminateStateModelOutput
    {
        public StateModel StateModel { get; set; }
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.StateModelsManagement.InputObjects
{
    using System;
    using Torvonix.Foundation.BusinessOrchestration.StateModelsManagement.OutputObjects;

    public class GetStateModelByNameInput : BaseInput
    {
        public string Name { get; set; }

        public GetStateModelByNameOutput GetStateModelByNameSync() => new GetStateModelByNameOutput { StateModel = AppServer.Copy(AppServer.StoredByName<StateModel>(Name)) };
    }

    /// <summary>
    /// Creates a state model: each transition joins two of its states, and a reason table it
    /// names must exist.
    /// </summary>
    public class CreateStateModelInput : BaseInput
    {
        public StateModel StateModel { get; set; }

        public CreateStateModelOutput CreateStateModelSync()
        {
            foreach (var transition in StateModel.StateTransitions ?? new StateModelTransitionCollection())
            {
                if (!StateModel.States.Contains(transition.FromState) || !StateModel.States.Contains(transition.ToState))
                {
                    throw new InvalidOperationException($"Transition '{transition.Name}' joins a state outside the model");
                }

                if (transition.ReasonLookupTable != null)
                {
                    AppServer.StoredByName<LookupTable>(transition.ReasonLookupTable);
                }
            }

            var created = AppServer.Create(StateModel);
            foreach (var state in created.States)
            {
                state.Id = AppServer.Save(new StateModelState { Name = state.Name }).Id;
            }

            return new CreateStateModelOutput { StateModel = created };
        }
    }

    public class TerminateStateModelInput : BaseInput
    {
        public StateModel StateModel { get; set; }

        public TerminateStateModelOutput TerminateStateModelSync() => new TerminateStateModelOutput { StateModel = AppServer.SetState(StateModel, UniversalState.Terminated) };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.TableManagement.InputObjects
{
    public class CreateLookupTableOutput
    {
        public LookupTable LookupTable { get; set; }
    }

    public class CreateLookupTableInput : BaseInput
    {
        public LookupTable LookupTable { get; set; }

        public CreateLookupTableOutput CreateLookupTableSync() => new CreateLookupTableOutput { LookupTable = AppServer.Create(LookupTable) };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.RuleManagement.InputObjects
{
    public class CreateRuleOutput
    {
        public Rule Rule { get; set; }
    }

    /// <summary>
    /// Creates a rule; the DEE action it runs must exist.
    /// </summary>
    public class CreateRuleInput : BaseInput
    {
        public Rule Rule { get; set; }

        public CreateRuleOutput CreateRuleSync()
        {
            AppServer.StoredByName<DeeAction>(Rule.DEERule);
            return new CreateRuleOutput { Rule = AppServer.Create(Rule) };
        }
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.ChecklistManagement.InputObjects
{
    public class OpenChecklistInstanceOutput
    {
        public ChecklistInstance ChecklistInstance { get; set; }
    }

    public class OpenChecklistInstanceInput : BaseInput
    {
        public Checklist Checklist { get; set; }

        public OpenChecklistInstanceOutput OpenChecklistInstanceSync() => new OpenChecklistInstanceOutput { ChecklistInstance = AppServer.OpenInstance(Checklist) };
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.DocumentManagement.InputObjects
{
    public class CreateDocumentVersionOutput
    {
        public Document Document { get; set; }
    }

    /// <summary>
    /// Creates the next version of the document's definition, or a new definition.
    /// </summary>
    public class CreateDocumentVersionInput : BaseInput
    {
        public Document Document { get; set; }

        public bool IsNewDefinition { get; set; }

        public CreateDocumentVersionOutput CreateDocumentVersionSync()
        {
            var document = (Document)AppServer.Copy(Document);
            if (IsNewDefinition)
            {
                document.DefinitionId = 0;
            }
            else
            {
                AppServer.Stored<Document>(Document.DefinitionId);
            }

            return new CreateDocumentVersionOutput { Document = AppServer.Create(document) };
        }
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.OutputObjects
{
    public class ActionOutput
    {
        public DeeAction Action { get; set; }
    }

    public class ActionGroupOutput
    {
        public ActionGroup ActionGroup { get; set; }
    }

    public class MakeActionsEffectiveOutput
    {
        public ActionCollection Actions { get; set; }
    }

    public class GetActionVersionsAsDataSetOutput
    {
        public NgpDataSet Actions { get; set; }
    }
}

namespace Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.InputObjects
{
    using Torvonix.Foundation.BusinessOrchestration.DynamicExecutionEngineManagement.OutputObjects;

    public class CreateActionGroupInput : BaseInput
    {
        public ActionGroup ActionGroup { get; set; }

        public ActionGroupOutput CreateActionGroupSync() => new ActionGroupOutput { ActionGroup = AppServer.WithActions(AppServer.Create(ActionGroup)) };
    }

    public class CompileAndSaveInput : BaseInput
    {
        public DeeAction Action { get; set; }

        public ActionOutput CompileAndSaveSync() => new ActionOutput { Action = AppServer.CompileAndSave(Action, false) };
    }

    public class CompileAndSaveWithNewVersionInput : BaseInput
    {
        public DeeAction Action { get; set; }

        public bool IsNewVersion { get; set; }

        public ActionOutput CompileAndSaveWithNewVersionSync() => new ActionOutput { Action = AppServer.CompileAndSave(Action, IsNewVersion) };
    }

    public class MakeActionsEffectiveInput : BaseInput
    {
        public ActionCollection Actions { get; set; }

        public MakeActionsEffectiveOutput MakeActionsEffectiveSync()
        {
            var output = new MakeActionsEffectiveOutput { Actions = new ActionCollection() };
            output.Actions.AddRange(Actions.Select(a => AppServer.WithGroups(AppServer.SetState(a, UniversalState.Effective))));
            return output;
        }
    }

    public class AddActionGroupActionsInput : BaseInput
    {
        public ActionGroup ActionGroup { get; set; }

        public ActionGroupActionCollection ActionGroupActions { get; set; }

        public ActionGroupOutput AddActionGroupActionsSync()
        {
            foreach (var link in ActionGroupActions)
            {
                AppServer.Link(link.ActionGroup ?? ActionGroup, link.Action);
            }

            return new ActionGroupOutput { ActionGroup = AppServer.WithActions(AppServer.Copy(AppServer.Stored<ActionGroup>(ActionGroup.Id))) };
        }
    }

    public class GetActionByIdInput : BaseInput
    {
        public long Id { get; set; }

        public ActionOutput GetActionByIdSync() => new ActionOutput { Action = AppServer.WithGroups(AppServer.Copy(AppServer.Stored<DeeAction>(Id))) };
    }

    /// <summary>
    /// Every version of the action's definition, one row each, by version.
    /// </summary>
    public class GetActionVersionsAsDataSetInput : BaseInput
    {
        public DeeAction Action { get; set; }

        public GetActionVersionsAsDataSetOutput GetActionVersionsAsDataSetSync()
        {
            var definitionId = AppServer.Stored<DeeAction>(Action.Id).DefinitionId;
            return new GetActionVersionsAsDataSetOutput
            {
                Actions = AppServer.Table(AppServer.All<DeeAction>().Where(a => a.DefinitionId == definitionId).OrderBy(a => a.Version),
                    new[] { "Id", "DefinitionId", "Name", "Classification", "Description", "IsEnabled", "Version", "UniversalState",
                        "ActionCode", "ValidationCode", "CreatedBy", "CreatedOn", "ModifiedBy", "ModifiedOn" }.Select(c => (c, c)).ToArray())
            };
        }
    }
}
