using System;
using Renravel.Common.Identifiers;

namespace MiriRa
{
	/// <summary>
	/// Provides identities for system objects.
	/// </summary>
	public static class SystemIdentifiers
	{
		/// <summary>User id.</summary>
		public static readonly Identifier UserId = new GuidIdentifier(Guid.Parse("68ad8c56-1d3b-49d8-8727-5280d819dcfc"));
		/// <summary>Yes/No Question ID.</summary>
		public static readonly Identifier YesNoQuestionId = new GuidIdentifier(Guid.Parse("0e977471-ddab-4761-a910-61b22a47b8ea"));
		/// <summary>ViewAuthorization ID.</summary>
		public static readonly Identifier ViewAuthorizationId = new GuidIdentifier(Guid.Parse("dc08c3a6-5702-4e32-80f0-297a2ea8bbcc"));
		/// <summary>ViewAuthorization Display ID.</summary>
		public static readonly Identifier ViewAuthorizationDisplayId = new GuidIdentifier(Guid.Parse("f2a3fade-9437-4ae6-9b2d-ee68b03649b7"));
		/// <summary>ViewAuthorization Property ID.</summary>
		public static readonly Identifier ViewAuthorizationPropertyId = new GuidIdentifier(Guid.Parse("ae084229-6f2f-408f-9e2b-2f75faf24d27"));
		/// <summary>ViewAuthorization Owned View Authorization ID.</summary>
		public static readonly Identifier ViewAuthorizationViewHeaderAuthorizationsId = new GuidIdentifier(Guid.Parse("f51459ee-2846-4f25-92b6-b4e75c5e5f2e"));
		/// <summary>ViewAuthorization Owned View Authorization ID.</summary>
		public static readonly Identifier ViewAuthorizationViewContentAuthorizationsId = new GuidIdentifier(Guid.Parse("2b79e5e2-dded-4f46-b6d5-eac06709f763"));
		/// <summary>ViewAuthorization Owned View Authorization ID.</summary>
		public static readonly Identifier ViewAuthorizationViewRegionAuthorizationsId = new GuidIdentifier(Guid.Parse("30bf82c0-49a0-466d-bd10-d9156aa50677"));
        /// <summary>ViewAuthorization Owned View Authorization ID.</summary>
        public static readonly Identifier ViewAuthorizationViewFooterAuthorizationsId = new GuidIdentifier(Guid.Parse("ebebffd6-dbf6-45b6-8fc3-d56d5baadfb3"));
        /// <summary>ViewAuthorization Owned View Authorization ID.</summary>
		public static readonly Identifier ViewAuthorizationAllViewPlaceholderId = new GuidIdentifier(Guid.Parse("e75d019c-5df9-4fbf-9afe-8aca80773b3a"));
		/// <summary>ViewElementAuthorization ID.</summary>
		public static readonly Identifier ViewElementAuthorizationId = new GuidIdentifier(Guid.Parse("ba6205ab-a4bc-4600-9f5e-c2caf1ac98ba"));
		/// <summary>ViewElementAuthorization View Property ID.</summary>
		public static readonly Identifier ViewElementAuthorizationViewPropertyId = new GuidIdentifier(Guid.Parse("5a89025f-ddb0-4263-98aa-71f8f9acce80"));
		/// <summary>ViewElementAuthorization Type ID.</summary>
		public static readonly Identifier ViewElementAuthorizationTypeId = new GuidIdentifier(Guid.Parse("35f47b37-f079-421e-bf26-aefaf7cf0dc5"));
		/// <summary>ViewElementAuthorization Property ID.</summary>
		public static readonly Identifier ViewElementAuthorizationPropertyId = new GuidIdentifier(Guid.Parse("9dccdcf7-081e-4430-a15a-3571cac67eff"));
		/// <summary>ViewElementAuthorization Behavior Authorizations ID.</summary>
		public static readonly Identifier ViewElementAuthorizationViewBehaviorAuthorizationsId = new GuidIdentifier(Guid.Parse("3cc7fc2c-0d43-4972-85b9-811ea6ed7881"));
		/// <summary>ViewElementAuthorization Display ID.</summary>
		public static readonly Identifier ViewElementAuthorizationDisplayId = new GuidIdentifier(Guid.Parse("6aeebe30-e98b-4d8f-80fe-7dfdb2cd63eb"));
		/// <summary>ViewElementAuthorization Child View Element Authorizations ID.</summary>
		public static readonly Identifier ViewElementAuthorizationChildViewElementAuthorizationsId = new GuidIdentifier(Guid.Parse("2fc29d55-7ee8-4e1a-a8f8-ef47bb517aa8"));
		/// <summary>ViewBehaviorAuthorization ID.</summary>
		public static readonly Identifier ViewBehaviorAuthorizationId = new GuidIdentifier(Guid.Parse("05e46522-7e90-434a-89bc-25cf33944a99"));
		/// <summary>ViewBehaviorAuthorization Display ID.</summary>
		public static readonly Identifier ViewBehaviorAuthorizationDisplayId = new GuidIdentifier(Guid.Parse("8111a814-45f4-4efb-a5b3-4282b36c0626"));
		/// <summary>ViewBehaviorAuthorization Property ID.</summary>
		public static readonly Identifier ViewBehaviorAuthorizationPropertyId = new GuidIdentifier(Guid.Parse("23bbb530-838f-4f0a-82bc-2fc6977ed857"));
		/// <summary>ViewBehaviorAuthorization View Property ID.</summary>
		public static readonly Identifier ViewBehaviorAuthorizationViewPropertyId = new GuidIdentifier(Guid.Parse("381e4a4d-3e47-40bd-9260-3f486b47fc2a"));
	}
}
