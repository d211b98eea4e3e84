/*
 * Extension method that reflects over the enum type, finds the member named by the value's string
 * form, and returns the FriendlyName of the first FriendlyNameAttribute on it, so each member
 * looked up must carry that attribute.
 */
using System;
using System.Reflection;
using Renravel.Common.Attribute;

namespace Renravel.Common.Utility
{
    public static class EnumFriendlyNameRetriever
    {
        public static string RetrieveFriendlyName<TEnum>(this TEnum enumMember)
        {
            Type enumType = typeof(TEnum);
            MemberInfo[] memberInfo = enumType.GetMember(Convert.ToString(enumMember));
            var friendlyNameAttribute = (FriendlyNameAttribute)memberInfo[0].GetCustomAttributes(typeof(FriendlyNameAttribute), false)[0];
            return friendlyNameAttribute.FriendlyName;
        }
    }
}
