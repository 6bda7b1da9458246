/*
 * Swagger operation filter that, for actions marked with SwaggerProducesAttribute, sets every
 * response's content types to exactly those listed on the attribute.
 */
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    public class ProducesFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var attribute =
                context.MethodInfo.GetCustomAttributes(true)
                    .FirstOrDefault(x => x is SwaggerProducesAttribute) as SwaggerProducesAttribute;

            if (attribute == null)
            {
                return;
            }

            // Replaces the generated response content types entirely with those given on the
            // attribute, keeping each response's schema.
            foreach (var response in operation.Responses.Values)
            {
                // Only the first content type's schema is reused; a response with no content gets
                // the listed types with a null schema.
                var schema = response.Content.Values.FirstOrDefault()?.Schema;
                response.Content = attribute.ContentTypes.ToDictionary(x => x, x => new OpenApiMediaType { Schema = schema });
            }
        }
    }
}
