/*
 * Holds one search hit: the process node where an expression was found, a usage text and a
 * comment, plus the node's type name. Each setter raises PropertyChanged only when the value
 * actually changes, so listeners hear only of real changes.
 */
using MiriRa.Process;
using System;
using System.ComponentModel;

namespace Renravel.UI.View.ProcessEditor
{
    public class ExpressionSearchResult : INotifyPropertyChanged
    {
        public ExpressionSearchResult(IProcessNode location, string usage, string comment)
        {
            this.Location = location;
            this.Usage = usage;
            this.Comment = comment;
            // NodeName comes from the node's runtime class; for example, a StartNode location
            // yields "StartNode". It is not refreshed if Location changes later, and location must
            // not be null here.
            this.NodeName = location.GetType().Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private IProcessNode _location;
        public IProcessNode Location
        {
            get
            {
                return this._location;
            }
            set
            {
                // The static object.Equals handles null on either side and otherwise defers to the
                // node's own equality.
                if (Equals(this._location, value))
                {
                    return;
                }

                this._location = value;
                this.OnPropertyChanged(nameof(Location));
            }
        }

        private string _usage;
        public string Usage
        {
            get
            {
                return this._usage;
            }
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts and
                // raises the event.
                if (string.Equals(this._usage, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._usage = value;
                this.OnPropertyChanged(nameof(Usage));
            }
        }


        private string _comment;
        public string Comment
        {
            get
            {
                return this._comment;
            }
            set
            {
                if (string.Equals(this._comment, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._comment = value;
                this.OnPropertyChanged(nameof(Comment));
            }
        }

        private string _nodeName;
        public string NodeName
        {
            get
            {
                return this._nodeName;
            }
            set
            {
                if (string.Equals(this._nodeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._nodeName = value;
                this.OnPropertyChanged(nameof(NodeName));
            }
        }


        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nobody has subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
