/*
 * Store response carrying the user's package ids; its ToString appends them after the base text.
 */
using UnityEngine;

namespace Quavinix
{
    public class StoreResponse : GenericResponse {
        public string[] user_packages;

        /// <summary>
        /// Each id is followed by ", ", so ["a","b"] prints "packages: [a, b, ]". user_packages
        /// must be non-null.
        /// </summary>
        public override string ToString() {
            var baseString = base.ToString();

            var pkgsString = string.Empty;
            foreach (var s in user_packages) {
                pkgsString += s + ", ";
            }

            return string.Format("{0}, packages: [{1}]", baseString, pkgsString);
        }
    }
}
