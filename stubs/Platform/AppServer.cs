// Stand-in for the platform's application server: it can't be had here, so this keeps every
// object in memory in the test process. The XxxSync() calls of Services.cs and the scenario
// library of TestScenarios.cs do their work here. The server's own data (configuration entries,
// entity types, scalar types, lookup tables) comes from ServerData.json; its one user account is
// the configured client user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;
using Torvonix.Foundation.Common.DynamicExecutionEngine;
using Torvonix.Foundation.Security;
using Torvonix.LightBusinessObjects.Infrastructure;
using DeeAction = Torvonix.Foundation.Common.DynamicExecutionEngine.Action;

namespace Torvonix.Foundation.BusinessOrchestration
{
    /// <summary>
    /// Base of every service input.
    /// </summary>
    public class BaseInput
    {
        public bool IgnoreLastServiceId { get; set; }
    }

    /// <summary>
    /// The in-memory application server.
    /// </summary>
    internal static class AppServer
    {
        private static readonly object gate = new object();
        private static readonly List<Entity> store = new List<Entity>();
        private static readonly Dictionary<long, string> itemApprovalRoles = new Dictionary<long, string>();
        private static readonly List<(long Group, long Action)> actionLinks = new List<(long, long)>();
        private static JObject data;
        private static long lastId;

        /// <summary>
        /// The account the client signs in with.
        /// </summary>
        internal static string CurrentUser =>
            (ClientConfigurationProvider.ConfigurationFactory ?? throw new InvalidOperationException("The client configuration is not set"))().UserName;

        internal static JObject Data
        {
            get
            {
                lock (gate)
                {
                    if (data == null)
                    {
                        JObject serverData;
                        using (var reader = new StreamReader(typeof(AppServer).Assembly.GetManifestResourceStream("ServerData.json")))
                        {
                            serverData = JObject.Parse(reader.ReadToEnd());
                        }

                        foreach (var name in serverData["entityTypes"])
                        {
                            Save(new EntityType { Name = (string)name });
                        }

                        foreach (JProperty scalar in serverData["scalarTypes"])
                        {
                            Save(new ScalarType { Name = scalar.Name, NativeType = (string)scalar.Value });
                        }

                        foreach (JProperty table in serverData["lookupTables"])
                        {
                            var lookupTable = new LookupTable { Name = table.Name };
                            lookupTable.Values.AddRange(table.Value.Select(v => new LookupTableValue { Value = (string)v, IsEnabled = true }));
                            Save(lookupTable);
                        }

                        data = serverData;
                    }

                    return data;
                }
            }
        }

        #region Store

        /// <summary>
        /// Stores a copy of the object (a new id when it has none) and returns another copy.
        /// </summary>
        internal static T Save<T>(T entity) where T : Entity
        {
            lock (gate)
            {
                var stored = (T)entity.Copy();
                var now = DateTime.Now;
                if (stored.Id == 0)
                {
                    stored.Id = ++lastId;
                    stored.CreatedBy = CurrentUser;
                    stored.CreatedOn = now;
                }

                stored.ModifiedBy = CurrentUser;
                stored.ModifiedOn = now;
                store.RemoveAll(e => e.Id == stored.Id);
                store.Add(stored);
                return (T)stored.Copy();
            }
        }

        /// <summary>
        /// The stored object itself, for the server's own changes.
        /// </summary>
        internal static T Stored<T>(long id, string typeName = null) where T : Entity
        {
            typeName = typeName ?? typeof(T).Name;
            return All<T>().FirstOrDefault(e => e.Id == id && e.GetType().Name == typeName)
                ?? throw new KeyNotFoundException($"{typeName} with Id {id} does not exist");
        }

        internal static T StoredByName<T>(string name, string typeName = null) where T : Entity
        {
            typeName = typeName ?? typeof(T).Name;
            return All<T>().LastOrDefault(e => e.Name == name && e.GetType().Name == typeName && e.UniversalState != UniversalState.Terminated)
                ?? throw new KeyNotFoundException($"{typeName} '{name}' does not exist");
        }

        internal static List<T> All<T>() where T : Entity
        {
            _ = Data;
            lock (gate)
            {
                return store.OfType<T>().ToList();
            }
        }

        internal static T Copy<T>(T entity) where T : Entity => (T)entity.Copy();

        /// <summary>
        /// Changes the stored object and returns a copy of it.
        /// </summary>
        internal static T Update<T>(T stored, Action<T> change) where T : Entity
        {
            change(stored);
            stored.ModifiedBy = CurrentUser;
            stored.ModifiedOn = DateTime.Now;
            return Copy(stored);
        }

        #endregion

        #region Objects and versions

        /// <summary>
        /// Creates an object. A version joins the definition it names, or starts a new one at
        /// version 0; it needs a stored change set. Other objects need a name no other of their
        /// type has.
        /// </summary>
        internal static T Create<T>(T entity, string approvalRole = null) where T : Entity
        {
            if (string.IsNullOrWhiteSpace(entity.Name))
            {
                throw new ArgumentException($"A {entity.GetType().Name} needs a name");
            }

            var copy = (T)entity.Copy();
            copy.Id = 0;
            copy.UniversalState = UniversalState.Created;
            copy.LockedBy = null;
            if (copy is EntityVersion version)
            {
                var isAction = copy is DeeAction;
                if (!isAction)
                {
                    Stored<ChangeSet>(version.ChangeSet?.Id ?? 0);
                }

                var versions = All<EntityVersion>().Where(v => v.DefinitionId == version.DefinitionId && v.DefinitionId != 0).ToList();
                version.Version = versions.Count == 0 ? (isAction ? 1 : 0) : versions.Max(v => v.Version) + 1;
                var saved = Save(copy);
                if (versions.Count == 0)
                {
                    Stored<EntityVersion>(saved.Id, saved.GetType().Name).DefinitionId = saved.Id;
                    ((EntityVersion)(Entity)saved).DefinitionId = saved.Id;
                }

                if (approvalRole != null)
                {
                    itemApprovalRoles[saved.Id] = approvalRole;
                }

                return saved;
            }

            if (All<Entity>().Any(e => e.GetType() == copy.GetType() && e.Name == copy.Name && e.UniversalState != UniversalState.Terminated))
            {
                throw new InvalidOperationException($"{copy.GetType().Name} '{copy.Name}' already exists");
            }

            return Save(copy);
        }

        /// <summary>
        /// Sets the state of a stored object.
        /// </summary>
        internal static T SetState<T>(T entity, UniversalState state) where T : Entity =>
            Update(Stored<T>(entity.Id, entity.GetType().Name), e => e.UniversalState = state);

        /// <summary>
        /// Only an approved version can be made effective.
        /// </summary>
        internal static EntityVersion SetEffective(EntityVersion version)
        {
            var stored = Stored<EntityVersion>(version.Id, version.GetType().Name);
            if (stored.UniversalState != UniversalState.Active && stored.UniversalState != UniversalState.Effective)
            {
                throw new InvalidOperationException($"{stored.Name} version {stored.Version} is {stored.UniversalState}: only an approved version can be made effective");
            }

            return Update(stored, e => e.UniversalState = UniversalState.Effective);
        }

        internal static void RequestApproval(ChangeSet changeSet) =>
            Update(Stored<ChangeSet>(changeSet.Id), c => c.State = ChangeSetState.InApproval);

        /// <summary>
        /// Approves the change set: its versions not yet approved become Active, or Effective
        /// when asked or when the change set makes them effective on approval. The current user
        /// needs the approval role of each item, or else that of the change set.
        /// </summary>
        internal static ChangeSet Approve(ChangeSet changeSet, bool makeEffective)
        {
            var stored = Stored<ChangeSet>(changeSet.Id);
            var user = All<User>().FirstOrDefault(u => u.UserAccount == CurrentUser);
            foreach (var item in All<EntityVersion>().Where(v => v.ChangeSet?.Id == stored.Id
                && (v.UniversalState == UniversalState.Created || v.UniversalState == UniversalState.Draft)))
            {
                var role = itemApprovalRoles.TryGetValue(item.Id, out var itemRole) ? itemRole : stored.ApprovalRole?.Name;
                if (role != null && (user == null || !user.Roles.Any(r => r.Name == role)))
                {
                    throw new UnauthorizedAccessException($"{CurrentUser} does not hold the role '{role}' that approves {item.Name}");
                }

                Update(item, v => v.UniversalState = makeEffective || stored.MakeEffectiveOnApproval ? UniversalState.Effective : UniversalState.Active);
            }

            return Update(stored, c => c.State = ChangeSetState.Approved);
        }

        internal static T Lock<T>(T entity) where T : Entity =>
            Update(Stored<T>(entity.Id, entity.GetType().Name), e => e.LockedBy = CurrentUser);

        #endregion

        #region Security

        internal static User GetUser(string account)
        {
            lock (gate)
            {
                if (!string.Equals(account, CurrentUser, StringComparison.OrdinalIgnoreCase))
                {
                    throw new KeyNotFoundException($"User account '{account}' does not exist");
                }

                var user = All<User>().FirstOrDefault(u => u.UserAccount == account)
                    ?? Stored<User>(Save(new User { Name = account, UserAccount = account }).Id);
                var copy = Copy(user);
                copy.Roles = new List<Role>(user.Roles);
                return copy;
            }
        }

        internal static Role GetRole(string name)
        {
            var role = StoredByName<Role>(name);
            var copy = Copy(role);
            copy.Users = new UserCollection();
            copy.Users.AddRange(role.Users);
            return copy;
        }

        internal static Role AddUsersToRole(Role role, IEnumerable<User> users)
        {
            var storedRole = Stored<Role>(role.Id);
            foreach (var user in users)
            {
                var storedUser = Stored<User>(GetUser(user.UserAccount).Id);
                if (!storedRole.Users.Any(u => u.Id == storedUser.Id))
                {
                    storedRole.Users.Add(storedUser);
                    storedUser.Roles.Add(storedRole);
                }
            }

            return GetRole(storedRole.Name);
        }

        #endregion

        #region Queries

        /// <summary>
        /// Evaluates the first entity filter of a query over the stored objects of its entity
        /// type: every filter must hold; the columns are its fields in position order (the
        /// order given among equal positions), sorted by the fields that ask for it.
        /// </summary>
        internal static NgpDataSet ExecuteQuery(QueryObject queryObject)
        {
            var entityFilter = queryObject.Query.EntityFilter[0];
            var rows = All<Entity>().Where(e => e.GetType().Name == entityFilter.EntityType)
                .Where(e => (entityFilter.Filter ?? new FilterCollection()).All(f => Matches(Value(e, f.Name), f.Operator, f.Value)));
            var fields = entityFilter.Properties.OrderBy(f => f.Position).ToList();
            IOrderedEnumerable<Entity> sorted = null;
            foreach (var field in fields.Where(f => f.Sort != FieldSort.None))
            {
                Func<Entity, object> key = e => Value(e, field.Name);
                sorted = sorted == null
                    ? (field.Sort == FieldSort.Ascending ? rows.OrderBy(key) : rows.OrderByDescending(key))
                    : (field.Sort == FieldSort.Ascending ? sorted.ThenBy(key) : sorted.ThenByDescending(key));
            }

            rows = sorted ?? rows;
            if (queryObject.Query.Top > 0)
            {
                rows = rows.Take(queryObject.Query.Top);
            }

            return Table(rows, fields.Select(f => (f.Alias ?? f.Name, f.Name)).ToArray());
        }

        /// <summary>
        /// One row per object, one column per (column name, property name).
        /// </summary>
        internal static NgpDataSet Table(IEnumerable<Entity> rows, params (string Column, string Property)[] columns)
        {
            var list = rows.ToList();
            var dataSet = new NgpDataSet();
            foreach (var column in columns)
            {
                var type = list.Select(e => e.GetType().GetProperty(column.Property)?.PropertyType).FirstOrDefault() ?? typeof(object);
                dataSet.Columns.Add(new KeyValuePair<string, Type>(column.Column, Nullable.GetUnderlyingType(type) ?? type));
            }

            dataSet.Rows.AddRange(list.Select(e => columns.Select(c => Value(e, c.Property)).ToArray()));
            return dataSet;
        }

        private static object Value(Entity entity, string property) =>
            (entity.GetType().GetProperty(property) ?? throw new ArgumentException($"{entity.GetType().Name} has no field '{property}'")).GetValue(entity);

        private static bool Matches(object value, FieldOperator op, object expected)
        {
            if (op == FieldOperator.Contains)
            {
                return value?.ToString().Contains(expected?.ToString() ?? "") == true;
            }

            int comparison;
            if (value == null || expected == null)
            {
                comparison = value == expected ? 0 : (value == null ? -1 : 1);
            }
            else
            {
                var type = value.GetType();
                var converted = type.IsEnum ? Enum.Parse(type, expected.ToString()) : Convert.ChangeType(expected, type);
                comparison = ((IComparable)value).CompareTo(converted);
            }

            switch (op)
            {
                case FieldOperator.Equal: return comparison == 0;
                case FieldOperator.NotEqual: return comparison != 0;
                case FieldOperator.GreaterThan: return comparison > 0;
                case FieldOperator.GreaterThanOrEqualTo: return comparison >= 0;
                case FieldOperator.LessThan: return comparison < 0;
                default: return comparison <= 0;
            }
        }

        #endregion

        #region Dynamic execution engine

        /// <summary>
        /// Compiles the action code (balanced brackets, braces and parentheses, and quotes closed
        /// on each line), then saves it: a new action gets version 1, an action already saved
        /// keeps its version.
        /// </summary>
        internal static DeeAction CompileAndSave(DeeAction action, bool newVersion)
        {
            Compile(action.ActionCode);
            if (action.Id == 0 || newVersion)
            {
                var created = Create(action);
                return WithGroups(created);
            }

            var stored = Stored<DeeAction>(action.Id);
            var copy = (DeeAction)action.Copy();
            copy.Version = stored.Version;
            copy.DefinitionId = stored.DefinitionId;
            copy.UniversalState = stored.UniversalState;
            copy.CreatedBy = stored.CreatedBy;
            copy.CreatedOn = stored.CreatedOn;
            return WithGroups(Save(copy));
        }

        private static void Compile(string code)
        {
            var open = new Stack<char>();
            foreach (var line in (code ?? throw new ArgumentException("The action has no code")).Split('\n'))
            {
                var text = line.Contains("//") ? line.Substring(0, line.IndexOf("//")) : line;
                if (text.Count(c => c == '"') % 2 != 0)
                {
                    throw new InvalidOperationException($"Compilation failed: unterminated string in '{line.Trim()}'");
                }

                foreach (var c in text)
                {
                    if ("({[".IndexOf(c) >= 0)
                    {
                        open.Push(c);
                    }
                    else if (")}]".IndexOf(c) >= 0 && (open.Count == 0 || "({[".IndexOf(open.Pop()) != ")}]".IndexOf(c)))
                    {
                        throw new InvalidOperationException($"Compilation failed: unexpected '{c}'");
                    }
                }
            }

            if (open.Count > 0)
            {
                throw new InvalidOperationException($"Compilation failed: '{open.Peek()}' is not closed");
            }
        }

        internal static void Link(ActionGroup group, DeeAction action)
        {
            Stored<ActionGroup>(group.Id);
            Stored<DeeAction>(action.Id);
            lock (gate)
            {
                if (!actionLinks.Contains((group.Id, action.Id)))
                {
                    actionLinks.Add((group.Id, action.Id));
                }
            }
        }

        internal static DeeAction WithGroups(DeeAction action)
        {
            action.ActionGroups = actionLinks.Where(l => l.Action == action.Id).Select(l => Copy(Stored<ActionGroup>(l.Group))).ToList();
            return action;
        }

        internal static ActionGroup WithActions(ActionGroup group)
        {
            group.Actions = new ActionCollection();
            group.Actions.AddRange(actionLinks.Where(l => l.Group == group.Id).Select(l => Copy(Stored<DeeAction>(l.Action))));
            return group;
        }

        #endregion

        #region Checklists

        /// <summary>
        /// Opens an instance of an effective checklist. An item is completed at once when its
        /// rule can fill it: a value or check activity whose business rule runs an enabled DEE
        /// action; every other item waits for its operator or system.
        /// </summary>
        internal static ChecklistInstance OpenInstance(Checklist checklist)
        {
            var stored = Stored<Checklist>(checklist.Id);
            if (stored.UniversalState != UniversalState.Effective)
            {
                throw new InvalidOperationException($"Checklist {stored.Name} is {stored.UniversalState}: only an effective checklist can be opened");
            }

            var instance = new ChecklistInstance { Name = $"{stored.Name}_{lastId + 1}", Checklist = Copy(stored) };
            foreach (var item in stored.Items)
            {
                var completed = item.Rule != null
                    && (item.ActivityType == ActivityType.Value || item.ActivityType == ActivityType.Check)
                    && RuleRuns(item.Rule);
                instance.Items.Add(new ChecklistItemInstance
                {
                    ChecklistItem = item,
                    SystemState = completed ? ChecklistItemInstanceSystemState.Completed : ChecklistItemInstanceSystemState.Pending
                });
            }

            return Save(instance);
        }

        private static bool RuleRuns(Rule rule)
        {
            var stored = All<Rule>().FirstOrDefault(r => r.Id == rule.Id);
            return stored != null && stored.Type == RuleType.BusinessLogic
                && All<DeeAction>().Any(a => a.Name == stored.DEERule && a.IsEnabled);
        }

        #endregion
    }
}
