using System.Linq;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    public class ConsumesFilter : IOperationFilter
    {
        public void Apply(Operation operation, OperationFilterContext context)
        {
            var attribute =
                context.ApiDescription.ActionAttributes()
                    .FirstOrDefault(x => x is SwaggerConsumesAttribute) as SwaggerConsumesAttribute;

            if (attribute == null)
            {
                return;
            }

            // Replaces the generated content types entirely with those given on the attribute.
            operation.Consumes.Clear();
            operation.Consumes = attribute.ContentTypes.ToList();
        }
    }
}
