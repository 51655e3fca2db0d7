/*
 * Wraps WMI queries. One checks whether a class is defined by searching meta_class, and the others
 * read one property from the first instance that a class query returns.
 */
using System.Management;

namespace Intuit.Spc.Authorization.Internal {
	//*********************************************
	//* Class: WmiUtilities
	//*********************************************
    internal static class WmiUtilities {	
		public static bool DoesWmiClassExist(string className) {
			// Backslashes are doubled before quotes are escaped, so the backslash added for a
			// quote is not doubled again. For example, a"b becomes a\"b inside the quoted WQL
			// literal.
			string escapedClassName = className == null ? null : className.Replace("\\", "\\\\").Replace("\"", "\\\"");

			using(ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher("SELECT * FROM meta_class WHERE __CLASS = \"" + escapedClassName + "\"")) {
				ManagementObjectCollection wmiObjectCollection =wmiSearcher.Get();

				if (wmiObjectCollection == null) {
					return false; }

				if (wmiObjectCollection.Count <= 0) {
					return false; }

				return true; } }

		public static object QueryWmi(string className, string field) {
			object wmiValue = null;

			using(ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT " + field + " FROM " + className))) {
				ManagementObjectCollection wmiObjectCollection =wmiSearcher.Get();

				if (wmiObjectCollection != null && wmiObjectCollection.Count >= 1) {
					// Only the first instance is read, and with no instances the result stays
					// null.
					foreach (ManagementBaseObject wmiObject in wmiObjectCollection) {
						wmiValue = ((ManagementObject)wmiObject)[field];
						break; } }

				return wmiValue; } }

		public static string QueryWmiText(string className, string field) {
			return((string)WmiUtilities.QueryWmi(className, field)); } }
}
