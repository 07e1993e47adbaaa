using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Torvonix.Core.PageObjects.Scenarios;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.SecurityManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.StateModelsManagement.InputObjects;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;
using Torvonix.TestScenarios.Others;

namespace Torvonix.Core.PageObjects.Tests
{
    /// <summary>
    /// The scenario helpers for objects, queries, security, configuration, entity types and
    /// state models, run against the application-server stand-in.
    /// </summary>
    [TestClass]
    public class ServerScenarioTests
    {
        [TestMethod]
        public void QueryScenarios_CreateQuery_StoresTheQueryAsBuilt()
        {
            // createQueryObject builds the query without storing it. Its defaults are a Top of 10
            // and a single filter aliased as the entity name plus "_1". Property positions start
            // at zero and follow the order the names were given.
            var built = QueryScenarios.createQueryObject("Q", "Material", new[] { "Name", "Description" });
            Assert.AreEqual(10, built.Query.Top);
            var filter = built.Query.EntityFilter.Single();
            Assert.AreEqual("Material_1", filter.Alias);
            CollectionAssert.AreEqual(new[] { 0, 1 }, filter.Properties.Select(p => p.Position).ToArray());
            CollectionAssert.AreEqual(new[] { "Name", "Description" }, filter.Properties.Select(p => p.Alias).ToArray());

            // A fresh GUID keeps the name unique on every run, so this call never meets an
            // existing query.
            var name = "Query_" + Guid.NewGuid();
            var stored = QueryScenarios.createQuery(name, "Site", new[] { "Name" });
            Assert.AreNotEqual(0L, stored.Id);
            // Reading the query back by name must return the same Id, which shows it was saved
            // under that name.
            Assert.AreEqual(stored.Id, ((Foundation.BusinessObjects.QueryObject.QueryObject)new GetObjectByNameInput { Name = name, Type = stored }.GetObjectByNameSync().Instance).Id);
        }

        [TestMethod]
        public void TerminateEntityScenario_ChecklistVersions_AreQueriedByNameAndSortedByVersion()
        {
            var checklist = TerminateEntityScenario.CreateCheckList(TerminateEntityScenario.CreateChangeSet());
            Assert.AreEqual(checklist.Name, TerminateEntityScenario.GetChecklist(checklist.Id).Name);
            CollectionAssert.Contains(LookupTableScenario.GetLookupTableByName("ChecklistType").Values.Select(v => v.Value).ToList(), "UXFAB_NA");

            // Asking for three versions gives versions 1, 2 and 3, each on its own change set.
            var versions = TerminateEntityScenario.CreateChecklistVersions(3, checklist);
            CollectionAssert.AreEqual(new[] { 1, 2, 3 }, versions.Select(v => v.Version).ToArray());
            Assert.AreEqual(3, versions.Select(v => v.ChangeSet.Id).Distinct().Count());
            // The middle version is terminated, and then an unrelated checklist is created. This
            // checks that GetChecklistVersionsState keeps only versions of this checklist's name,
            // keyed in ascending version order.
            new TerminateObjectInput { Object = versions[1] }.TerminateObjectSync();
            TerminateEntityScenario.CreateCheckList(TerminateEntityScenario.CreateChangeSet());

            var states = TerminateEntityScenario.GetChecklistVersionsState(checklist.Name);

            CollectionAssert.AreEqual(new[] { 1, 2, 3 }, states.Keys.ToArray());
            CollectionAssert.AreEqual(new[] { "Created", "Terminated", "Created" }, states.Values.ToArray());
        }

        [TestMethod]
        public void ChangeEntityMainStateScenario_TryCreateStateModel_CreatesOnceThenFindsIt()
        {
            var name = "Model_" + Guid.NewGuid();
            // The lookup of an unknown name throws KeyNotFoundException rather than returning
            // null. This confirms the model does not exist before the first create.
            Assert.ThrowsExactly<System.Collections.Generic.KeyNotFoundException>(() => new GetStateModelByNameInput { Name = name }.GetStateModelByNameSync());

            // The first call returns true and builds 6 states and 13 transitions. The first state
            // carries a single Color attribute.
            Assert.IsTrue(ChangeEntityMainStateScenario.TryCreateStateModel(name, "Site", out var created));
            Assert.AreEqual(6, created.States.Count);
            Assert.AreEqual(13, created.StateTransitions.Count);
            Assert.AreEqual("rgba(255, 153, 153, 1)", created.States[0].Attributes.Single().Value);
            Assert.AreEqual("Color", created.States[0].Attributes.Single().ScalarType.Name);
            Assert.AreEqual("Reason 1", created.StateTransitions[3].ReasonDefaultValue);

            // A second call with the same name returns false and hands back the existing model
            // through the out value.
            Assert.IsFalse(ChangeEntityMainStateScenario.TryCreateStateModel(name, "Site", out var found));
            Assert.AreEqual(created.Id, found.Id);
        }

        [TestMethod]
        public void ChangeEntityMainStateScenario_SiteWithMainState_IsCreatedRetrievedAndTerminated()
        {
            var site = ChangeEntityMainStateScenario.CreateSiteEntityInstance();
            var again = ChangeEntityMainStateScenario.CreateSiteEntityInstance();
            // Passing false creates a site with no main state.
            Assert.IsNull(ChangeEntityMainStateScenario.CreateSiteEntityInstance(false).CurrentMainState);

            var retrieved = ChangeEntityMainStateScenario.RetrieveEntityInstance(site.Id);
            Assert.AreEqual("State 1", retrieved.CurrentMainState.CurrentState.Name);
            Assert.AreEqual(retrieved.CurrentMainState.StateModel.Id, again.CurrentMainState.StateModel.Id);
            var siteType = Torvonix.TestScenarios.EntityTypeScenario.GetEntityTypeByName("Site");
            // Several calls to CreateSiteEntityInstance still attach exactly one model of this
            // name to Site, so they share it rather than adding copies.
            Assert.AreEqual(1, siteType.StateModels.Count(m => m.Name == ChangeEntityMainStateScenario.STATE_MODEL_NAME));

            // Terminating the model also terminates the entity holding it, and afterwards the
            // model can no longer be found by name.
            ChangeEntityMainStateScenario.TerminateStateModel(retrieved, retrieved.CurrentMainState.StateModel);
            Assert.AreEqual(UniversalState.Terminated, ChangeEntityMainStateScenario.RetrieveEntityInstance(site.Id).UniversalState);
            Assert.ThrowsExactly<System.Collections.Generic.KeyNotFoundException>(() => new GetStateModelByNameInput { Name = ChangeEntityMainStateScenario.STATE_MODEL_NAME }.GetStateModelByNameSync());
        }

        /// <summary>
        /// Relations are expected to be grouped under their class names, so these empty subclasses
        /// supply the keys Resource and Area.
        /// </summary>
        private class Resource : EntityRelation { }

        private class Area : EntityRelation { }

        [TestMethod]
        public void BusinessControlsScenarios_CreateSite_GetsOrCreates()
        {
            // With a null name, a generated name is the 30-character prefix plus 32 more
            // characters, 62 in all.
            var random = BusinessControlsScenarios.CreateSite((string)null);
            StringAssert.StartsWith(random.Name, "Z_Automatic_Created_Test_Site_");
            Assert.AreEqual("Z_Automatic_Created_Test_Site_".Length + 32, random.Name.Length);

            var name = "Site_" + Guid.NewGuid();
            var created = BusinessControlsScenarios.CreateSite(name);
            Assert.AreEqual(name, created.Name);
            // A second call with an existing name returns that site instead of creating another.
            Assert.AreEqual(created.Id, BusinessControlsScenarios.CreateSite(name).Id);

            var attributes = new AttributeCollection { ["Area"] = "North" };
            var relations = new EntityRelationCollection { new Resource(), new Area(), new Resource() };
            // The 7 becomes the DataGroupId. Three relations land under two keys: Resource gets 2
            // and Area gets 1.
            var detailed = BusinessControlsScenarios.CreateSite(7, attributes, relations);
            Assert.AreEqual(7L, detailed.DataGroupId);
            Assert.AreEqual("North", detailed.Attributes["Area"]);
            Assert.AreEqual(2, detailed.RelationCollection["Resource"].Count);
            Assert.AreEqual(1, detailed.RelationCollection["Area"].Count);
        }

        [TestMethod]
        public void BusinessControlsScenarios_AddCustomPropertyAndAttributeToSite_AddsBothFields()
        {
            // The "N" format drops the hyphens, so the name holds only letters and digits.
            var property = "Prop" + Guid.NewGuid().ToString("N");
            BusinessControlsScenarios.AddCustomPropertyAndAttributeToSite(property, property + "Attr");

            var site = Torvonix.TestScenarios.EntityTypeScenario.GetEntityTypeByName("Site");
            Assert.AreEqual(EntityTypePropertyType.Property, site.Properties.Single(p => p.Name == property).PropertyType);
            Assert.AreEqual(EntityTypePropertyType.Attribute, site.Properties.Single(p => p.Name == property + "Attr").PropertyType);
            Assert.AreEqual("string", site.Properties.Single(p => p.Name == property).ScalarType.NativeType);
            Assert.IsTrue(site.IsSchemaGenerated);
            // Adding an existing property name again throws, even with a different attribute name.
            Assert.ThrowsExactly<InvalidOperationException>(() => BusinessControlsScenarios.AddCustomPropertyAndAttributeToSite(property, "Other"));
        }

        [TestMethod]
        public void BaseInit_PutsTheUserInTheRoleOnce()
        {
            // BaseInit has already run for the session. The user must appear in the role exactly
            // once, seen from both the user and the role.
            var user = new GetUserByUserAccountInput { UserAccount = BaseContext.UserName }.GetUserByUserAccountSync().User;
            Assert.AreEqual(1, user.Roles.Count(r => r.Name == BaseContext.UserRole));
            var role = new GetRoleByNameInput { Name = BaseContext.UserRole }.GetRoleByNameSync().Role;
            Assert.AreEqual(1, role.Users.Count(u => u.UserAccount == BaseContext.UserName));

            // Running BaseInit again must not add the user a second time.
            BaseContext.BaseInit(AssemblySetup.RunContext);
            Assert.AreEqual(1, new GetRoleByNameInput { Name = BaseContext.UserRole }.GetRoleByNameSync().Role.Users.Count);
        }
    }
}
