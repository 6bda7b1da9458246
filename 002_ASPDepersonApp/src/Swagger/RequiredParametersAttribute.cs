/*
 * Lets an action state which of its Swagger parameters are required, and applies that. The filter
 * reads the attribute from the action method. "*" marks every parameter and the request body
 * required. Otherwise each parameter is required exactly when its name is listed, overriding
 * whatever the generator had set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ASP.Deperson.App.Swagger
{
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
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Operations with no parameter list are skipped entirely, so "*" then leaves the
            // request body unchanged as well.
            if (operation.Parameters == null)
            {
                return;
            }

            var attribute =
                context.MethodInfo.GetCustomAttributes(true)
                    .FirstOrDefault(x => x is RequiredParametersAttribute) as RequiredParametersAttribute;

            if (attribute == null)
            {
                return;
            }

            foreach (var parameter in operation.Parameters)
            {
                if (attribute.ParameterNames.Contains("*"))
                {
                    parameter.Required = true;
                }
                else
                {
                    // Names are compared case-sensitively, e.g. listing "Id" leaves a parameter
                    // named "id" optional, even if the generator had marked it required.
                    parameter.Required = attribute.ParameterNames.Contains(parameter.Name);
                }
            }

            // The request body is no longer one of the parameters; "*" marks it required too.
            if (operation.RequestBody != null && attribute.ParameterNames.Contains("*"))
            {
                operation.RequestBody.Required = true;
            }
        }
    }
}
