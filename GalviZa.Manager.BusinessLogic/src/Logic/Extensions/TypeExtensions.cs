using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    /// <summary>
    /// Extension<see cref="Type"/>s.
    /// </summary>
    public static class TypeExtensions
    {
        public static string GetCamelCaseName(this Type type)
        {
            // For example typeof(SSOUser) gives "sSOUser", because only the first letter is
            // lowered.
            return type.Name.ToCamelCase();
        }

        /// <summary>
        /// Get the full assembly name but to prevent the version number from being returned.
        /// So the returned value is X,Y instead of X,Y, Versoin=A.B.C.D, Culture=neutral, PublicKeyToken=null
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string AssemblyNameWithoutVersion(this Type type)
        {
            // Only the short assembly name is used below, which leaves out version, culture and
            // key token.
            var assemblyName = type.Assembly.GetName();

            return $"{type.FullName}, {assemblyName.Name}";
        }
    }
}
