// Stand-in for Swashbuckle.Swagger.Annotations (API documentation attributes of a package for IIS-hosted
// Web API that this self-hosted build does not use): the attribute only carries its values.
using System;

namespace Swashbuckle.Swagger.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerOperationAttribute : Attribute
    {
        public SwaggerOperationAttribute(string operationId = null)
        {
            OperationId = operationId;
        }

        public string OperationId { get; set; }
        public string[] Tags { get; set; }
    }
}
