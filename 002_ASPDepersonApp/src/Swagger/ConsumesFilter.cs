/*
 * Swagger operation filter that, for actions marked with SwaggerConsumesAttribute, sets the
 * request body's content types to exactly those listed on the attribute.
 */
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    public class ConsumesFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var attribute =
                context.MethodInfo.GetCustomAttributes(true)
                    .FirstOrDefault(x => x is SwaggerConsumesAttribute) as SwaggerConsumesAttribute;

            if (attribute == null)
            {
                return;
            }

            // Replaces the generated content types entirely with those given on the attribute,
            // keeping the generated body schema.
            var schema = operation.RequestBody?.Content.Values.FirstOrDefault()?.Schema;
            // Only the first generated content type's schema is kept. When there was no body, the
            // schema is null and the new content types have none.
            operation.RequestBody = operation.RequestBody ?? new OpenApiRequestBody();
            operation.RequestBody.Content = attribute.ContentTypes.ToDictionary(x => x, x => new OpenApiMediaType { Schema = schema });
        }
    }
}
