/*
 * Holds settable per-category counts for entities, views, element packs and services, plus a
 * generated line count; two read-only properties sum some of these counts each time they are read.
 */
#pragma warning disable 1591

namespace MiriRa.Analysis
{
    using System.Runtime.CompilerServices;
    using System.ComponentModel;


    public class ProjectMetrics : INotifyPropertyChanged
    {
        public int EntityMetrics { get; set; }
        
        public int EntityBehaviorMetrics { get; set; }
        
        public int EntityPropertiesMetrics { get; set; }
        
        public int EntityBehaviorProcessNodeMetrics { get; set; }
        
        public int ViewMetrics { get; set; }
        
        public int ViewBehaviorMetrics { get; set; }
        
        public int ViewElementMetrics { get; set; }
        
        public int ViewBehaviorProcessNodeMetrics { get; set; }
        
        public int ElementPackMetrics { get; set; }
        
        public int ElementPackBehaviorMetrics { get; set; }
        
        public int ElementPackElementMetrics { get; set; }
        
        public int ElementPackBehaviorProcessNodeMetrics { get; set; }

        /// <summary>
        /// Has no setter and follows its two inputs; for example, 3 web services and 2 query
        /// services give 5.
        /// </summary>
        public int ServiceMetrics => WebServiceMetrics + QueryServiceMetrics;

        public int WebServiceMetrics { get; set; }
        
        public int QueryServiceMetrics { get; set; }

        public long GeneratedLinesOfCode { get; set; }

        /// <summary>
        /// Adds only component-level counts, leaving out the top-level entity, view and element
        /// pack counts and their behavior counts; for example, 10 entity properties and 4 entity
        /// process nodes with all else zero give 14.
        /// </summary>
        public int TotalComponentsMetrics => EntityPropertiesMetrics + EntityBehaviorProcessNodeMetrics + ViewElementMetrics + ViewBehaviorProcessNodeMetrics +
                                                ElementPackElementMetrics + ElementPackBehaviorProcessNodeMetrics + WebServiceMetrics + QueryServiceMetrics;
        #pragma warning disable 0067
        /// <summary>
        /// The setters here do not raise this event, so changing a count sends no notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
    }
}
#pragma warning restore 1591
