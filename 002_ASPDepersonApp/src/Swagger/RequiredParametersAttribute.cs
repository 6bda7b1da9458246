using System;
using System.Collections.Generic;
using System.Linq;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
    /// <summary>
    /// Lists the parameter names to mark as required in the documentation; "*" marks all of them.
    /// </summary>
    public class RequiredParametersAttribute : Attribute
    {
        public RequiredParametersAttribute(params string[] parameterNames)
        {
            ParameterNames = parameterNames;
        }

        public IEnumerable<string> ParameterNames { get; }
    }

    public class RequiredParametersFilter : IOperationFilter
    {
        public void Apply(Operation operation, OperationFilterContext context)
        {
            if (operation.Parameters == null)
            {
                return;
            }

            var attribute =
                context.ApiDescription.ActionAttributes()
                    .FirstOrDefault(x => x is RequiredParametersAttribute) as RequiredParametersAttribute;

            if (attribute == null)
            {
                return;
            }

            // Every parameter not listed is set to not required, which overrides what the
            // generator inferred.
            foreach (var parameter in operation.Parameters)
            {
                if (attribute.ParameterNames.Contains("*"))
                {
                    parameter.Required = true;
                }
                else
                {
                    parameter.Required = attribute.ParameterNames.Contains(parameter.Name);
                }
            }
        }
    }
}
