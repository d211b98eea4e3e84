/*
 * Describes one package feature with fixed metadata, plus two mutable states that are set
 * internally: the detected state and the state requested for planning.
 */
namespace EvneVex.BundleApplicationFramework
{
    public class BundleFeature
    {
        /// <summary>
        /// The parameters take attributes before level, while the properties list Level before
        /// Attributes, so callers must follow the parameter order.
        /// </summary>
        internal BundleFeature(string packageId, string id, string parentFeatureId, string title, string description, int size, int display, int attributes, int level)
        {
            this.PackageId = packageId;
            this.Id = id;
            this.ParentId = parentFeatureId;
            this.Title = title;
            this.Description = description;
            this.Size = size;
            this.Display = display;
            this.Attributes = attributes;
            this.Level = level;
        }


        public string PackageId { get; }

        public string Id { get; }

        public string ParentId { get; }

        public string Title { get; }

        public string Description { get; }

        public int Size { get; }

        public int Display { get; }

        public int Level { get; }

        public int Attributes { get; }

        public BundleFeatureState State { get; private set; }

        /// <summary>
        /// Tells apart "no request made" from a request equal to the default state; it turns true
        /// on the first SetRequestState call and is never cleared here.
        /// </summary>
        public bool RequestStateSet { get; private set; }

        public BundleFeatureState RequestState { get; private set; }

        /// <summary>
        /// Until this is called, State holds the enum's default value.
        /// </summary>
        internal void SetFeatureDetectState(BundleFeatureState state)
        {
            this.State = state;
        }

        internal void SetRequestState(BundleFeatureState requestState)
        {
            this.RequestStateSet = true;
            this.RequestState = requestState;
        }
    }
}
