/*
 * Test helpers that set up server-side fixtures through synchronous service calls: Sites found by
 * name or created with generated values, Documents built on change sets and moved through
 * universal-state transitions, and extra varchar fields added to the Site entity type. The Site
 * overloads all end in the four-argument CreateSite, which either returns an existing Site or
 * sends a new one to CreateObjectSync. Each document helper first sets up a change set with
 * MakeEffectiveOnApproval turned off, attaches it to a DocumentBOScenario and calls Setup. Where
 * state changes follow, they run in a fixed order: SetActive, then change-set approval, then
 * SetEffective. Generated names end in a GUID, so repeated runs do not collide.
 */
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using System;
using Torvonix.TestScenarios;
using Torvonix.TestScenarios.Others;
using ChangeSetScenario = Torvonix.TestScenarios.ChangeSetScenario;
using Torvonix.Foundation.BusinessOrchestration.DocumentManagement.InputObjects;
using Torvonix.Foundation.Common.Base;
using Torvonix.Foundation.BusinessOrchestration.SecurityManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.EntityTypeManagement.InputObjects;

namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Has only static members and keeps no state, so every call works against the server directly,
    /// and nothing created here is removed by these members.
    /// </summary>
    public class BusinessControlsScenarios
    {
        /// <summary>
        /// Gets the Site with the given name, or creates it when it cannot be found. A random name is used when none is given
        /// </summary>
        /// <param name="name">Site Name</param>
        /// <returns>The created Site</returns>
        public static Site CreateSite(string name)
        {
            // Passes nulls for the data group, attributes and relations, so a newly created Site
            // gets only its name and the generated description and documentation URL.
            return CreateSite(name, null, null, null);
        }
      
   
        /// <summary>
        /// Create a Site with random name. The Site is created on the root, with all attributes, given properties and relations sent as parameters by the user
        /// </summary>
        /// <param name="dataGroupId">Site DataGroup Id</param>
        /// <param name="attributeCollection"> Site Attribute Collection</param>
        /// <param name="relationCollection"> Site Relation Collection</param>
        /// <returns>The created Site</returns>
        public static Site CreateSite(long? dataGroupId, AttributeCollection attributeCollection, EntityRelationCollection relationCollection)
        {
            // A null name makes the four-argument overload skip the lookup and create a new Site
            // under a generated name.
            return CreateSite(null, dataGroupId, attributeCollection, relationCollection);
        }

        /// <summary>
        /// Gets the Site with the given name, or creates it with all attributes, given properties and relations sent as parameters by the user. A random name is used when none is given
        /// </summary>
        /// <param name="siteName">Site Name</param>
        /// <param name="dataGroupId">Site DataGroup Id</param>
        /// <param name="attributeCollection"> Site Attribute Collection</param>
        /// <param name="relationCollection"> Site Relation Collection</param>
        /// <returns>The created Site</returns>
        public static Site CreateSite(string siteName, long? dataGroupId, AttributeCollection attributeCollection, EntityRelationCollection relationCollection)
        {

            Site newSite = new Site();
            // Null, empty and whitespace-only names take the generated-name branch, where no
            // lookup happens and a new Site is created.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                // A GUID without hyphens is 32 hex characters, so the name is the fixed prefix
                // followed by 32 characters that differ on each call.
                newSite.Name = "Z_Automatic_Created_Test_Site_" + Guid.NewGuid().ToString().Replace("-", "");
            }
            else
            {
                newSite.Name = siteName;
                // Looks the name up first; Type is set to a Site instance so the service knows
                // which entity type to search.
                Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects.GetObjectByNameInput getByNameInput = new Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects.GetObjectByNameInput();
                getByNameInput.Name = siteName;
                getByNameInput.Type = new Site();
                // Any exception from the lookup is swallowed and treated as "not found", so
                // control falls through and a new Site is created under the given name.
                try
                {
                    // An existing Site is returned as it is, and the data group, attributes and
                    // relations passed in are not applied to it.
                    return getByNameInput.GetObjectByNameSync().Instance as Site;
                }
                catch(Exception) { }   
            }
            // Only non-null arguments are copied onto the new Site; omitted ones keep whatever the
            // Site constructor set.
            if (dataGroupId != null)
            {
                newSite.DataGroupId = dataGroupId.Value;
            }
            if (attributeCollection != null)
            {
                newSite.Attributes = attributeCollection;
            }

            // Description and documentation URL are regenerated on every create from a GUID that
            // keeps its hyphens, so no two created Sites share them.
            newSite.Description = "Test_Description_" + Guid.NewGuid().ToString();
            newSite.DocumentationURL = "http://testdocURL_" + Guid.NewGuid().ToString();

            if (relationCollection != null)
            {
                // Relations are regrouped into a collection keyed by each relation's runtime type
                // name. For example, two relations of type A and one of type B give key A with two
                // entries and key B with one. The key check lets later relations of an already
                // seen type join the existing group instead of adding the key again.
                newSite.RelationCollection = new TorvonixEntityRelationCollection();
                foreach (EntityRelation relation in relationCollection)
                {
                    if (!newSite.RelationCollection.ContainsKey(relation.GetType().Name))
                    {
                        newSite.RelationCollection.Add(relation.GetType().Name, new EntityRelationCollection());
                    }
                    newSite.RelationCollection[relation.GetType().Name].Add(relation);
                }
            }
            Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects.CreateObjectInput createObjectInput = new Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects.CreateObjectInput();
            createObjectInput.Object = newSite;

            // The Site returned is the Object from the service output, cast back to Site, not the
            // local newSite.
            Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.OutputObjects.CreateObjectOutput createObjectOutput = createObjectInput.CreateObjectSync();
            return createObjectOutput.Object as Site;
        }


        /// <summary>
        /// Creates a new document versioned with 2 versions: Version 1 without state; Version 2 active
        /// </summary>
        /// <returns>The created document</returns>
        public static Document CreateDocumentWithVersions()
        {
            // The name is the fixed prefix plus a hyphen-free GUID, which makes each document
            // unique.
            string docName = "DocumentTest-" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            ChangeSetScenario.ChangeSetBOScenario initialChangeSetScenario = new ChangeSetScenario.ChangeSetBOScenario();
            // MakeEffectiveOnApproval is turned off on every change set these helpers build, so
            // becoming effective is left to separate explicit steps.
            initialChangeSetScenario.ChangeSet.MakeEffectiveOnApproval = false;
            // Set Role as approval Role
            initialChangeSetScenario.ChangeSet.ApprovalRole = new GetRoleByNameInput { Name = BaseContext.UserRole }.GetRoleByNameSync().Role;
            // Setup runs only after MakeEffectiveOnApproval and the approval role are set, so the
            // change set is saved with them; the document scenario then uses this saved change
            // set.
            initialChangeSetScenario.Setup();
            DocumentBOScenario definitionDocScenario = new DocumentBOScenario();
            definitionDocScenario.Entity.Name = docName;
            definitionDocScenario.Entity.Description = "";
            definitionDocScenario.Entity.URL = "http://google.pt";
            definitionDocScenario.Entity.ContentStorageType = ContentStorageType.ExternalURL;
            // The change set must be attached before the document's Setup call so the document is
            // created inside it.
            definitionDocScenario.ChangeSet = initialChangeSetScenario.ChangeSet;
            definitionDocScenario.Entity.Author = "Alex Sample";
            definitionDocScenario.Setup();
            // Adds one more version under a second change set; the entity returned is the first
            // document object, whose ChangeSet this call has replaced with the second change set.
            CreateDocumentVersion(definitionDocScenario, initialChangeSetScenario);

            return definitionDocScenario.Entity;
        }

        private static void CreateDocumentVersion(DocumentBOScenario definitionDocScenario, ChangeSetScenario.ChangeSetBOScenario initialChangeSetScenario)
        {
            // The request wraps the existing document, and IsNewDefinition false marks the new
            // record as a version of that document's definition rather than a new definition.
            CreateDocumentVersionInput versionInput = new CreateDocumentVersionInput() { Document = definitionDocScenario.Entity };
            versionInput.IsNewDefinition = false;

            // The second change set is set up without an approval role; only
            // MakeEffectiveOnApproval is changed before Setup.
            ChangeSetScenario.ChangeSetBOScenario changeSetScenario2 = new ChangeSetScenario.ChangeSetBOScenario();
            changeSetScenario2.ChangeSet.MakeEffectiveOnApproval = false;
            changeSetScenario2.Setup();

            // The scenario's entity and the version request are both pointed at the second change
            // set before the version is created.
            definitionDocScenario.Entity.ChangeSet = changeSetScenario2.ChangeSet;
            versionInput.Document.ChangeSet = changeSetScenario2.ChangeSet;

            versionInput.CreateDocumentVersionSync();
        }
        /// <summary>
        /// Creates a new document with a baseline state only (Active)
        /// </summary>
        /// <param name="docName">Document name</param>
        /// <param name="author">The author of the document</param>
        /// <returns>The created document</returns>
        public static Document CreateSingleDocument(string docName, string author)
        {
            // The given name is used as a prefix to the hyphen-free GUID; a null docName leaves
            // just the 32 GUID characters, because C# concatenation treats null as empty.
            string uniqueDocName = docName + Guid.NewGuid().ToString().Replace("-", string.Empty);
            ChangeSetScenario.ChangeSetBOScenario initialChangeSetScenario = new ChangeSetScenario.ChangeSetBOScenario();
            initialChangeSetScenario.ChangeSet.MakeEffectiveOnApproval = false;
            // Set Role as approval Role
            initialChangeSetScenario.ChangeSet.ApprovalRole = new GetRoleByNameInput { Name = BaseContext.UserRole }.GetRoleByNameSync().Role;
            initialChangeSetScenario.Setup();
            DocumentBOScenario definitionDocScenario = new DocumentBOScenario();
            definitionDocScenario.Entity.Name = uniqueDocName;
            definitionDocScenario.Entity.Description = "";
            definitionDocScenario.Entity.URL = "http://google.pt";
            definitionDocScenario.Entity.ContentStorageType = ContentStorageType.ExternalURL;
            definitionDocScenario.ChangeSet = initialChangeSetScenario.ChangeSet;
            // The author is stored exactly as passed, with no default or check.
            definitionDocScenario.Entity.Author = author;

            // Only Setup runs here, with no SetActive, approval or SetEffective, so the document
            // stays in whatever state Setup leaves it.
            definitionDocScenario.Setup();
            return definitionDocScenario.Entity;
        }

        /// <summary>
        /// Creates a single Document with Effective universal state
        /// </summary>
        /// <param name="authorName">The author of the document</param>
        /// <returns>The created document</returns>
        public static Document CreateSingleDocumentEffectiveUniversalState(string authorName = "bd")
        {
            // The fixed prefix plus a hyphen-free GUID gives a unique name on every call, whatever
            // author is passed.
            string uniqueDocName = "DocBD" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            ChangeSetScenario.ChangeSetBOScenario initialChangeSetScenario = new ChangeSetScenario.ChangeSetBOScenario();
            initialChangeSetScenario.ChangeSet.MakeEffectiveOnApproval = false;
            // Set Role as approval Role
            initialChangeSetScenario.ChangeSet.ApprovalRole = new GetRoleByNameInput { Name = BaseContext.UserRole }.GetRoleByNameSync().Role;

            initialChangeSetScenario.Setup();

            DocumentBOScenario docScenario = new DocumentBOScenario();
            docScenario.Entity.Name = uniqueDocName;
            docScenario.Entity.Description = "";
            docScenario.ChangeSet = initialChangeSetScenario.ChangeSet;

            docScenario.Entity.URL = "http://google.pt";
            docScenario.Entity.ContentStorageType = ContentStorageType.ExternalURL;
            docScenario.Entity.Author = authorName;

            docScenario.Setup();

            // The order matters: the document is set active, the change set holding it is
            // approved, and only then is the document set effective, because
            // MakeEffectiveOnApproval was turned off for this change set.
            docScenario.SetActive();
            initialChangeSetScenario.ApproveChangeSet();
            docScenario.SetEffective();

            return docScenario.Entity;
        }


        /// <summary>
        /// Creates a document with all universal states: Draft; Active; Effective; Terminated
        /// </summary>
        /// <returns>The created document</returns>
        public static Document CreateDocumentWithAllUniversalStates()
        {
            // The definition document and each of the four versions use separate change sets, and
            // every version shares the definition's DefinitionId. The entity returned is the
            // definition itself, not any of the versions.
            DocumentBOScenario definitionDocScenario = CreateDefinitionDocument();
            CreateDocumentVersionWithUniversalState(definitionDocScenario, UniversalState.Draft);
            CreateDocumentVersionWithUniversalState(definitionDocScenario, UniversalState.Active);
            CreateDocumentVersionWithUniversalState(definitionDocScenario, UniversalState.Effective);
            CreateDocumentVersionWithUniversalState(definitionDocScenario, UniversalState.Terminated);
            return definitionDocScenario.Entity;
        }

        /// <summary>
        /// Returns the scenario rather than the entity, so callers can reach both the Document and
        /// the DefinitionId needed to add versions to it.
        /// </summary>
        public static DocumentBOScenario CreateDefinitionDocument()
        {
            string docName = "DocumentTest-" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            ChangeSetScenario.ChangeSetBOScenario initialChangeSetScenario = new ChangeSetScenario.ChangeSetBOScenario();
            initialChangeSetScenario.ChangeSet.MakeEffectiveOnApproval = false;
            // Unlike the other helpers, this change set gets no approval role before Setup.
            initialChangeSetScenario.Setup();
            DocumentBOScenario definitionDocScenario = new DocumentBOScenario();
            definitionDocScenario.Entity.Name = docName;
            definitionDocScenario.Entity.Description = "";
            definitionDocScenario.ChangeSet = initialChangeSetScenario.ChangeSet;
            definitionDocScenario.Entity.URL = "http://google.pt";
            definitionDocScenario.Entity.ContentStorageType = ContentStorageType.ExternalURL;
            definitionDocScenario.Entity.Author = "Alex Sample";

            definitionDocScenario.Setup();
            return definitionDocScenario;
        }

        private static void CreateDocumentVersionWithUniversalState(DocumentBOScenario definitionDocScenario, UniversalState universalState)
        {
            // Each version gets its own unique name, even though all of them are linked to the
            // same definition.
            string docName = "DocumentTest-" + Guid.NewGuid().ToString().Replace("-", string.Empty);

            //Create change set
            ChangeSetScenario.ChangeSetBOScenario initialChangeSetScenario = new ChangeSetScenario.ChangeSetBOScenario();
            initialChangeSetScenario.ChangeSet.MakeEffectiveOnApproval = false;
            // Set Role as approval Role
            initialChangeSetScenario.ChangeSet.ApprovalRole = new GetRoleByNameInput { Name = BaseContext.UserRole }.GetRoleByNameSync().Role;
            initialChangeSetScenario.Setup();

            //Create document version
            DocumentBOScenario docScenario = new DocumentBOScenario();
            docScenario.Entity.Name = docName;
            docScenario.Entity.Description = "";
            docScenario.Entity.DefinitionId = definitionDocScenario.Entity.DefinitionId; //link the version to the definition
            // A fresh change set per version means that approving one version's change set does
            // not touch the others.
            docScenario.ChangeSet = initialChangeSetScenario.ChangeSet;
            docScenario.Entity.URL = "http://google.pt";
            docScenario.Entity.ContentStorageType = ContentStorageType.ExternalURL;
            docScenario.Entity.Author = "Alex Sample";
            docScenario.Setup();

            // Active means SetActive followed by approval of this version's change set, and
            // Effective adds SetEffective after that approval. Terminated calls Terminate
            // directly, with no activation or approval. Any other value matches no case, so the
            // version is left as Setup created it.
            switch (universalState)
            {
                case UniversalState.Draft:             
                    docScenario.SetActive();
                    break;
                case UniversalState.Active:
                    docScenario.SetActive();
                    initialChangeSetScenario.ApproveChangeSet();
                    break;
                case UniversalState.Effective:
                    docScenario.SetActive();
                    initialChangeSetScenario.ApproveChangeSet();
                    docScenario.SetEffective();
                    break;
                case UniversalState.Terminated:
                    docScenario.Terminate();
                    break;
            }
        }

        // Add custom properties and attributes to Site
        public static void AddCustomPropertyAndAttributeToSite(string propertyName, string attributeName)
        {
            // The Site entity type is fetched by name so the new fields can be added to its
            // current definition.
            EntityType siteEntityType = null;
            EntityTypeProperty customProperty = null;
            EntityTypeProperty customAttrib = null;
            siteEntityType = EntityTypeScenario.GetEntityTypeByName("Site");

            // The property and the attribute differ only in PropertyType; both are varchar of size
            // 256, copied on clone and enabled.
            customProperty = new EntityTypeProperty();
            customProperty.Name = propertyName;
            customProperty.PropertyType = EntityTypePropertyType.Property;
            // The scalar type is resolved by its name, "varchar", rather than built locally.
            customProperty.ScalarType = Utilities.GetScalarTypeByName("varchar");
            customProperty.ScalarSize = 256;
            customProperty.CopyOnClone = true;
            customProperty.IsEnabled = true;

            customAttrib = new EntityTypeProperty();
            customAttrib.Name = attributeName;
            customAttrib.PropertyType = EntityTypePropertyType.Attribute;
            customAttrib.ScalarType = Utilities.GetScalarTypeByName("varchar");
            customAttrib.ScalarSize = 256;
            customAttrib.CopyOnClone = true;
            customAttrib.IsEnabled = true;

            AddEntityTypePropertiesInput input = new AddEntityTypePropertiesInput();
            input.EntityType = siteEntityType;
            // Both fields are added in one request, so they reach the entity type together.
            input.EntityTypeProperties = new EntityTypePropertyCollection() { customProperty, customAttrib };
            // The entity type returned by the add call replaces the fetched one, so the schema
            // request that follows carries the newly added fields.
            siteEntityType = input.AddEntityTypePropertiesSync().EntityType;

            // Schema generation runs after the fields are added, so the generated database schema
            // includes them.
            GenerateEntityTypeDBSchemaInput generateEntityTypeDBSchemaInput = new GenerateEntityTypeDBSchemaInput() { EntityType = siteEntityType };
            siteEntityType = generateEntityTypeDBSchemaInput.GenerateEntityTypeDBSchemaSync().EntityType;
        }

    }
}
