// Stand-in for the platform's business objects (Torvonix.Foundation.*): only the types and members
// that src/ uses, plus the links the in-memory application server (AppServer.cs) fills in.
using System;
using System.Collections.Generic;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using Torvonix.Foundation.Common.Base;
using Torvonix.Foundation.Security;

namespace Torvonix.Foundation.Common.Base
{
    public enum UniversalState
    {
        Created,
        Draft,
        Active,
        Effective,
        Terminated
    }
}

namespace Torvonix.Foundation.Common
{
    public enum FieldSort
    {
        None,
        Ascending,
        Descending
    }

    public enum FieldOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo,
        Contains
    }

    public enum LogicalOperator
    {
        And,
        Or
    }

    /// <summary>
    /// Table data as the server sends it: column names and types, then rows.
    /// </summary>
    public class NgpDataSet
    {
        public List<KeyValuePair<string, Type>> Columns { get; set; } = new List<KeyValuePair<string, Type>>();

        public List<object[]> Rows { get; set; } = new List<object[]>();
    }
}

namespace Torvonix.Foundation.Security
{
    using Torvonix.Foundation.BusinessObjects;

    public class Role : Entity
    {
        public UserCollection Users { get; set; } = new UserCollection();
    }

    public class User : Entity
    {
        public string UserAccount { get; set; }

        public List<Role> Roles { get; set; } = new List<Role>();
    }

    public class UserCollection : List<User>
    {
    }
}

namespace Torvonix.Foundation.BusinessObjects
{
    /// <summary>
    /// Base of every stored object: the server sets id, audit fields, state and lock.
    /// </summary>
    public class Entity
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public UniversalState UniversalState { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string LockedBy { get; set; }

        internal Entity Copy() => (Entity)MemberwiseClone();
    }

    /// <summary>
    /// An object kept in versions: all versions share the DefinitionId.
    /// </summary>
    public class EntityVersion : Entity
    {
        public long DefinitionId { get; set; }

        public int Version { get; set; }

        public ChangeSet ChangeSet { get; set; }
    }

    public class ChangeSet : Entity
    {
        public string Type { get; set; }

        public bool MakeEffectiveOnApproval { get; set; } = true;

        public Role ApprovalRole { get; set; }

        public ChangeSetState State { get; set; }
    }

    public enum ChangeSetState
    {
        Created,
        InApproval,
        Approved
    }

    public class AttributeCollection : Dictionary<string, object>
    {
    }

    public class EntityRelation : Entity
    {
    }

    public class EntityRelationCollection : List<EntityRelation>
    {
    }

    public class TorvonixEntityRelationCollection : Dictionary<string, EntityRelationCollection>
    {
    }

    public class Site : Entity
    {
        public long DataGroupId { get; set; }

        public AttributeCollection Attributes { get; set; }

        public string DocumentationURL { get; set; }

        public TorvonixEntityRelationCollection RelationCollection { get; set; }

        public CurrentEntityState CurrentMainState { get; set; }
    }

    public enum ContentStorageType
    {
        Database,
        ExternalURL
    }

    public class Document : EntityVersion
    {
        public string URL { get; set; }

        public ContentStorageType ContentStorageType { get; set; }

        public string Author { get; set; }
    }

    public class LookupTable : Entity
    {
        public LookupTableValueCollection Values { get; set; } = new LookupTableValueCollection();
    }

    public class LookupTableValue
    {
        public string Value { get; set; }

        public string Description { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class LookupTableValueCollection : List<LookupTableValue>
    {
    }

    public class ScalarType : Entity
    {
        public string NativeType { get; set; }
    }

    public enum EntityTypePropertyType
    {
        Property,
        Attribute
    }

    public class EntityTypeProperty
    {
        public string Name { get; set; }

        public EntityTypePropertyType PropertyType { get; set; }

        public ScalarType ScalarType { get; set; }

        public int ScalarSize { get; set; }

        public bool CopyOnClone { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class EntityTypePropertyCollection : List<EntityTypeProperty>
    {
    }

    public class EntityType : Entity
    {
        public EntityTypePropertyCollection Properties { get; set; } = new EntityTypePropertyCollection();

        public StateModelCollection StateModels { get; set; } = new StateModelCollection();

        public bool IsSchemaGenerated { get; set; }
    }

    public class StateModel : Entity
    {
        public string EntityTypeName { get; set; }

        public StateModelStateCollection States { get; set; }

        public StateModelTransitionCollection StateTransitions { get; set; }
    }

    public class StateModelCollection : List<StateModel>
    {
    }

    public class StateModelState : Entity
    {
        public StateModelStateAttributeCollection Attributes { get; set; }
    }

    public class StateModelStateCollection : List<StateModelState>
    {
    }

    public class StateModelStateAttribute
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public ScalarType ScalarType { get; set; }
    }

    public class StateModelStateAttributeCollection : List<StateModelStateAttribute>
    {
    }

    public class StateModelTransition : Entity
    {
        public StateModelState FromState { get; set; }

        public StateModelState ToState { get; set; }

        public string ReasonDefaultValue { get; set; }

        public string ReasonLookupTable { get; set; }
    }

    public class StateModelTransitionCollection : List<StateModelTransition>
    {
    }

    public class CurrentEntityState
    {
        public StateModel StateModel { get; set; }

        public StateModelState CurrentState { get; set; }
    }

    public enum RuleType
    {
        BusinessLogic,
        Validation
    }

    public class Rule : Entity
    {
        public RuleType Type { get; set; }

        public string Scope { get; set; }

        public string DEERule { get; set; }
    }

    public enum ChecklistExecutionMode
    {
        Manual,
        Immediate
    }

    public enum TrackingType
    {
        Attended,
        Operator,
        System
    }

    public enum ActivityType
    {
        None,
        Checkbox,
        Check,
        Value,
        Signature
    }

    public class Checklist : EntityVersion
    {
        public ChecklistExecutionMode ExecutionMode { get; set; }

        public string Scope { get; set; }

        public string Type { get; set; }

        public ChecklistItemCollection Items { get; set; }
    }

    public class ChecklistItem
    {
        public string Name { get; set; }

        public int? Order { get; set; }

        public bool IsFloating { get; set; }

        public bool IsOptional { get; set; }

        public TrackingType TrackingType { get; set; }

        public ActivityType ActivityType { get; set; }

        public Rule Rule { get; set; }

        public string DocumentationURL { get; set; }

        public bool SignatureAllowSelf { get; set; }

        public Role SignatureRole { get; set; }

        public string Group { get; set; }

        public ChecklistItemParameterCollection ChecklistItemParameters { get; set; }
    }

    public class ChecklistItemCollection : List<ChecklistItem>
    {
    }

    public enum ChecklistItemParameterType
    {
        List,
        DateTimePicker,
        Decimal,
        Email,
        Time,
        Password
    }

    public enum ChecklistItemParameterSource
    {
        None,
        Table,
        Query
    }

    public enum DateTimePickerMode
    {
        DateTime,
        Date,
        Time
    }

    public enum RangeType
    {
        Inclusive,
        Exclusive
    }

    public class ChecklistItemParameter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ChecklistItemParameterType Type { get; set; }

        public DateTimePickerMode DateTimePickerMode { get; set; }

        public int DisplayOrder { get; set; }

        public object DefaultValue { get; set; }

        public string DocumentationURL { get; set; }

        public string Format { get; set; }

        public ChecklistItemParameterSource Source { get; set; }

        public bool IsOptional { get; set; }

        public string LookupTable { get; set; }

        public decimal? LowerRangeValue { get; set; }

        public decimal? UpperRangeValue { get; set; }

        public RangeType RangeType { get; set; }

        public QueryObject.QueryObject Query { get; set; }
    }

    public class ChecklistItemParameterCollection : List<ChecklistItemParameter>
    {
    }

    public enum ChecklistItemInstanceSystemState
    {
        Pending,
        Completed
    }

    public class ChecklistItemInstance
    {
        public ChecklistItem ChecklistItem { get; set; }

        public ChecklistItemInstanceSystemState SystemState { get; set; }
    }

    public class ChecklistInstance : Entity
    {
        public Checklist Checklist { get; set; }

        public List<ChecklistItemInstance> Items { get; set; } = new List<ChecklistItemInstance>();
    }
}

namespace Torvonix.Foundation.BusinessObjects.QueryObject
{
    using Torvonix.Foundation.Common;

    public class QueryObject : Entity
    {
        public string EntityTypeName { get; set; }

        public Query Query { get; set; }
    }

    public class Query
    {
        public int Top { get; set; }

        public bool Distinct { get; set; }

        public EntityFilterCollection EntityFilter { get; set; }

        public RelationCollection Relations { get; set; }

        public QueryParameterCollection QueryParameters { get; set; }
    }

    public class EntityFilter
    {
        public string Alias { get; set; }

        public string EntityType { get; set; }

        public FilterCollection Filter { get; set; }

        public FieldCollection Properties { get; set; }
    }

    public class EntityFilterCollection : List<EntityFilter>
    {
    }

    public class Filter
    {
        public string Name { get; set; }

        public FieldOperator Operator { get; set; }

        public object Value { get; set; }

        public LogicalOperator LogicalOperator { get; set; }
    }

    public class FilterCollection : List<Filter>
    {
    }

    public class Field
    {
        public string Name { get; set; }

        public string Alias { get; set; }

        public bool IsUserAttribute { get; set; }

        public int Position { get; set; }

        public FieldSort Sort { get; set; }
    }

    public class FieldCollection : List<Field>
    {
    }

    public class Relation
    {
    }

    public class RelationCollection : List<Relation>
    {
    }

    public class QueryParameter
    {
        public string Name { get; set; }

        public System.Data.ParameterDirection Direction { get; set; }

        public bool IsOptional { get; set; }

        public ScalarType Type { get; set; }
    }

    public class QueryParameterCollection : List<QueryParameter>
    {
    }
}

namespace Torvonix.Foundation.Common.DynamicExecutionEngine
{
    using Torvonix.Foundation.BusinessObjects;

    public class Action : EntityVersion
    {
        public string ActionCode { get; set; }

        public string ValidationCode { get; set; }

        public string Classification { get; set; }

        public bool IsEnabled { get; set; }

        public List<ActionGroup> ActionGroups { get; set; } = new List<ActionGroup>();
    }

    public class ActionCollection : List<Action>
    {
    }

    public class ActionGroup : Entity
    {
        public ActionCollection Actions { get; set; } = new ActionCollection();
    }

    public class ActionGroupAction
    {
        public Action Action { get; set; }

        public ActionGroup ActionGroup { get; set; }
    }

    public class ActionGroupActionCollection : List<ActionGroupAction>
    {
    }
}
