using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    /// <summary>
    /// Marks an action whose request body is a file, so the generated documentation shows a
    /// required file upload parameter.
    /// </summary>
    public class BinaryPayloadAttribute : Attribute
    {
        public BinaryPayloadAttribute()
        {
            ParameterName = "payload";
        }

        public string ParameterName { get; set; }
    }

    public class BinaryPayloadFilter : IOperationFilter
    {
        public void Apply(Operation operation, OperationFilterContext context)
        {
            var attribute =
                context.ApiDescription.ActionAttributes()
                    .FirstOrDefault(x => x is BinaryPayloadAttribute) as BinaryPayloadAttribute;

            if (attribute == null)
            {
                return;
            }

            // Swashbuckle leaves Parameters null on operations without any, so the list is created
            // before adding to it.
            if (operation.Parameters == null)
            {
                operation.Parameters = new System.Collections.Generic.List<IParameter>();
            }

            operation.Parameters.Add(new BodyParameter
            {
                Name = attribute.ParameterName,
                Required = true,
                Schema = new Schema { Type = "file" }
            });
        }
    }
}
