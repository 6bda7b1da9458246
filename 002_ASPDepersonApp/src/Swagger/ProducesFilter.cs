using System.Linq;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    public class ProducesFilter : IOperationFilter
    {
        public void Apply(Operation operation, OperationFilterContext context)
        {
            var attribute =
                context.ApiDescription.ActionAttributes()
                    .FirstOrDefault(x => x is SwaggerProducesAttribute) as SwaggerProducesAttribute;

            if (attribute == null)
            {
                return;
            }

            // Replaces the generated response content types entirely with those given on the
            // attribute.
            operation.Produces.Clear();
            operation.Produces = attribute.ContentTypes.ToList();
        }
    }
}
