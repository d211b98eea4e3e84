using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Configuration
{
    /// <summary>
    /// Input mask template grouped by category, with a human-readable description and a sample of
    /// input that matches MaskString.
    /// </summary>
    public class MaskTemplate : INotifyPropertyChanged
    {
        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the category.
        /// </summary>
        /// <value>
        ///     The category.
        /// </value>
        public string Category { get; set; }

        /// <summary>
        ///     Gets or sets the description.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets the mask string.
        /// </summary>
        /// <value>
        ///     The mask string.
        /// </value>
        public string MaskString { get; set; }

        /// <summary>
        ///     Gets or sets the example.
        /// </summary>
        /// <value>
        ///     The example.
        /// </value>
        public string Example { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MaskTemplate" /> class.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="description">The description.</param>
        /// <param name="maskString">The mask string.</param>
        /// <param name="example">The example.</param>
        public MaskTemplate(string category, string description, string maskString, string example)
        {
            // Values are taken as given; no check is made that Example actually fits MaskString.
            Category = category;
            Description = description;
            MaskString = maskString;
            Example = example;
        }
        
        /// <summary>
        ///     Notification if property has changed
        /// </summary>
        /// <param name="propertyName">
        ///     Name of the property that has changed
        /// </param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local avoids a null delegate call if the last subscriber
            // detaches at the same moment.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
