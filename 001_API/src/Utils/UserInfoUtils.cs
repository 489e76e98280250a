/*
 * Normalizes a UserInfo in place by reflection: each public property holding null or an empty
 * string is set to null, and the same instance is returned.
 */
using System.Reflection;

using API.Models;

namespace API.Utils;

public static class UserInfoUtils
    {
        public static UserInfo RemoveNullOrEmptyProperties(UserInfo userInfo)
        {
            // Evaluated lazily while the loop writes; each test reads only its own property.
            var properties = userInfo.GetType().GetProperties()
                .Where(property =>
                {
                    var value = property.GetValue(userInfo);
                    return value == null || (value is string stringValue && string.IsNullOrEmpty(stringValue));
                });

            foreach (var property in properties)
            {
                property.SetValue(userInfo, null);
            }

            return userInfo;
        }
    }
