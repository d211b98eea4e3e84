using System;
using MiriRa.Common;

namespace Renravel.Build
{
    /// <summary>
    /// One error of a build as the studio lists it: where it came from, what it says and the model
    /// to navigate to.
    /// </summary>
    public class RenravelErrorDetail
    {
        public string Category { get; set; }
        public string LibraryName { get; set; }
        public string IlItem { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public string Message { get; set; }
        public string Comment { get; set; }
        public Exception Exception { get; set; }
        public IModelDefinition ModelDefinition { get; set; }

        public override string ToString()
        {
            return $"Category: {Category}, Library: {LibraryName}, Item: {IlItem}, Line: {Line}, Column: {Column}, Message: {Message}, Comment: {Comment}";
        }
    }
}
