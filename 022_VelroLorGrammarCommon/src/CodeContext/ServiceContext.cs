/*
 * Holds flags for gRPC, REST and SOAP exposure and a list of service model names, filled from
 * IServiceSettings and copied through Clone. The settings constructor turns each model string into
 * a QualifiedName. The parameterless constructor exists so Clone can create an empty instance and
 * then fill it through the protected helper, which subclasses can also call from their own Clone
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.CodeContext
{
    public class ServiceContext : ICloneable
    {
        public bool RequiresGrpcExposureSupport { get; set; }
        public bool RequiresRestExposureSupport { get; set; }
        public bool RequiresSoapSupport { get; set; }
        public List<QualifiedName> ServiceModels { get; set; }

        public ServiceContext()
        {
        }

        /// <summary>
        /// A null serviceSettings leaves every flag false and ServiceModels null. A non-null
        /// settings object whose ServiceModels is null gives an empty list instead.
        /// </summary>
        public ServiceContext(IServiceSettings serviceSettings)
        {
            if (serviceSettings != null)
            {
                RequiresGrpcExposureSupport = serviceSettings.RequiresGrpcExposureSupport;
                RequiresRestExposureSupport = serviceSettings.RequiresRestExposureSupport;
                RequiresSoapSupport = serviceSettings.RequiresSoapSupport;
                ServiceModels = serviceSettings.ServiceModels?.Select(serviceModel => new QualifiedName(serviceModel))
                                                              .ToList()
                                ?? new List<QualifiedName>();
            }
        }

        public virtual object Clone()
        {
            ServiceContext newServiceContext = new ServiceContext();
            Clone(ref newServiceContext, this);
            return newServiceContext;
        }

        /// <summary>
        /// Builds a new list from each model's Clone result, so the copy and the original hold
        /// separate list objects. A null ServiceModels stays null in the copy.
        /// </summary>
        protected void Clone(ref ServiceContext newServiceContext, ServiceContext originalServiceContext)
        {
            newServiceContext.RequiresGrpcExposureSupport = originalServiceContext.RequiresGrpcExposureSupport;
            newServiceContext.RequiresRestExposureSupport = originalServiceContext.RequiresRestExposureSupport;
            newServiceContext.RequiresSoapSupport = originalServiceContext.RequiresSoapSupport;
            newServiceContext.ServiceModels = originalServiceContext.ServiceModels?
                                                                    .Select(model => (QualifiedName)model.Clone())
                                                                    .ToList();
        }
    }
}
