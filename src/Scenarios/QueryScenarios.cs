using System;
using Torvonix.Foundation.BusinessObjects;
using Torvonix.Foundation.BusinessObjects.QueryObject;
using Torvonix.Foundation.BusinessOrchestration.GenericServiceManagement.InputObjects;
using Torvonix.Foundation.BusinessOrchestration.QueryManagement.InputObjects;
using Torvonix.Foundation.Common;
using Torvonix.Foundation.Common.Base;

namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Query scenarios
    /// </summary>
    public class QueryScenarios
    {
        /// <summary>
        /// Creates a query object for a certain query name and entity type name with the provided list of attributes.
        /// </summary>
        /// <param name="name">The query name</param>
        /// <param name="entityTypeName">The type of entity name</param>
        /// <param name="fields">The list of attributes</param>
        /// <returns>Query Object</returns>
        public static QueryObject createQueryObject(string name, string entityTypeName, string[] fields)
        {
            // Each field becomes both name and alias, and its position follows the array order, so
            // fields[0] gets position 0. A null array throws here; an empty array gives a query
            // with no properties.
            FieldCollection properties = new FieldCollection();
            for (int i = 0; i < fields.Length; i++)
                properties.Add(new Field() { Alias = fields[i], IsUserAttribute = false, Name = fields[i], Position = i, Sort = FieldSort.None });

            // The query keeps at most 10 rows and filters on one entity, aliased as the type name
            // plus "_1", for example "Material_1". There are no filters and no relations.
            QueryObject queryObject = new QueryObject()
            {
                Description = "",
                EntityTypeName = entityTypeName,
                Name = name,
                Query = new Query()
                {
                    Top = 10,
                    Distinct = false,
                    EntityFilter = new EntityFilterCollection()
                    {
                        new EntityFilter() { Alias = entityTypeName+"_1", EntityType=entityTypeName, Filter = new FilterCollection(), Properties=properties }
                    },
                    Relations = new RelationCollection()
                }
            };

            return queryObject;
        }

        /// <summary>
        /// Invoke the CreateObject OMB to create a query object for a certain query name and entity type name with the provided list of attributes.
        /// </summary>
        /// <param name="name">The query name</param>
        /// <param name="entityTypeName">The type of entity name</param>
        /// <param name="fields">The list of attributes</param>
        /// <returns>Query Object</returns>
        public static QueryObject createQuery(string name, string entityTypeName, string[] fields)
        {
            // The object is built locally first and then saved. The returned instance is the one
            // produced by the service, not the local object.
            QueryObject queryObject = createQueryObject(name, entityTypeName, fields);
            CreateObjectInput createObjectInput = new CreateObjectInput() { Object = queryObject };
            // The "as" cast yields null instead of throwing if the service returns some other
            // type.
            return createObjectInput.CreateObjectSync().Object as QueryObject;
        }
    }//endOfClass
}//endOfNamespace
