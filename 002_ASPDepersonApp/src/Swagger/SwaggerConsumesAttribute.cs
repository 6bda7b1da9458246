/*
 * Method attribute listing the request content types that ConsumesFilter writes into the Swagger
 * description.
 */
using System;
using System.Collections.Generic;

namespace ASP.Deperson.App.Swagger
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerConsumesAttribute : Attribute
    {
        public SwaggerConsumesAttribute(params string[] contentTypes)
        {
            ContentTypes = contentTypes;
        }

        public IEnumerable<string> ContentTypes { get; }
    }
}
