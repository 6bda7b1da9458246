/*
 * Marks an action whose request body is a raw file, and rewrites that action's Swagger description
 * to match. The filter finds the attribute on the action method, makes sure there is a request
 * body with at least one content type, uses ParameterName as the body's description, marks the
 * body required, and gives every content type a binary string schema. Because it is registered
 * after ConsumesFilter, the content types declared with SwaggerConsumesAttribute are kept and only
 * their schemas change.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    public class BinaryPayloadAttribute : Attribute
    {
        public BinaryPayloadAttribute()
        {
            // This default ends up as the body description when no other name is set.
            ParameterName = "payload";
        }

        public string ParameterName { get; set; }
    }

    public class BinaryPayloadFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var attribute =
                context.MethodInfo.GetCustomAttributes(true)
                    .FirstOrDefault(x => x is BinaryPayloadAttribute) as BinaryPayloadAttribute;

            if (attribute == null)
            {
                return;
            }

            // The file is the request body: a binary schema under each content type the action
            // consumes, or under application/octet-stream when none is given.
            if (operation.RequestBody == null)
            {
                operation.RequestBody = new OpenApiRequestBody();
            }

            if (operation.RequestBody.Content.Count == 0)
            {
                operation.RequestBody.Content.Add("application/octet-stream", new OpenApiMediaType());
            }

            // The name only becomes descriptive text, e.g. "payload" by default; it matches
            // nothing on the action.
            operation.RequestBody.Description = attribute.ParameterName;
            operation.RequestBody.Required = true;

            foreach (var mediaType in operation.RequestBody.Content.Values)
            {
                mediaType.Schema = new OpenApiSchema { Type = "string", Format = "binary" };
            }
        }
    }
}
