// Stand-in for Westwind.Utilities.Configuration.AppConfiguration (Westwind.Utilities, served by no registry), used by
// 021_MediaBaseCommander MediabaseCommanderConfiguration: a settings class whose public fields and properties are
// read from and written to an XML file; values and list items go through their TypeDescriptor converters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Westwind.Utilities.Configuration
{
	public interface IConfigurationProvider
	{
		/// <summary>Fills the settings object from the store; false when nothing was stored yet.</summary>
		bool Read (AppConfiguration config);

		bool Write (AppConfiguration config);
	}

	public abstract class AppConfiguration
	{
		protected IConfigurationProvider Provider { get; set; }

		/// <summary>
		/// Reads the settings through the provider; null means an XML file per settings class in the user's
		/// application data folder.
		/// </summary>
		public void Initialize (IConfigurationProvider provider = null)
		{
			// Unlike Westwind, whose default provider reads a section of the application .config
			// file, this stub's default never touches the .config file.
			Provider = provider ?? new XmlFileConfigurationProvider (XmlFileConfigurationProvider.DefaultFileName (GetType ()));
			Provider.Read (this);
		}

		public bool Write ()
		{
			if (Provider == null)
				Initialize ();
			return Provider.Write (this);
		}
	}

	public class XmlFileConfigurationProvider : IConfigurationProvider
	{
		public string XmlConfigurationFile { get; set; }

		public XmlFileConfigurationProvider (string xmlConfigurationFile)
		{
			XmlConfigurationFile = xmlConfigurationFile;
		}

		public static string DefaultFileName (Type configType)
		{
			var entry = Assembly.GetEntryAssembly ();
			var appName = entry != null ? entry.GetName ().Name : "TorroRenCMS";
			return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), appName, configType.Name + ".xml");
		}

		public bool Read (AppConfiguration config)
		{
			if (!File.Exists (XmlConfigurationFile))
				return false;
			var root = XDocument.Load (XmlConfigurationFile).Root;
			foreach (var member in Members (config.GetType ())) {
				var element = root.Element (member.Name);
				if (element == null)
					continue;
				var type = MemberType (member);
				var itemType = ListItemType (type);
				object value;
				if (itemType != null) {
					var list = (IList)Activator.CreateInstance (typeof(List<>).MakeGenericType (itemType));
					var converter = TypeDescriptor.GetConverter (itemType);
					foreach (var item in element.Elements ("item"))
						list.Add (converter.ConvertFromString (null, CultureInfo.InvariantCulture, item.Value));
					value = list;
				} else {
					value = TypeDescriptor.GetConverter (type).ConvertFromString (null, CultureInfo.InvariantCulture, element.Value);
				}
				SetValue (member, config, value);
			}
			return true;
		}

		public bool Write (AppConfiguration config)
		{
			var root = new XElement (config.GetType ().Name);
			foreach (var member in Members (config.GetType ())) {
				var type = MemberType (member);
				var value = GetValue (member, config);
				var itemType = ListItemType (type);
				if (itemType != null) {
					var converter = TypeDescriptor.GetConverter (itemType);
					var element = new XElement (member.Name);
					if (value != null)
						foreach (var item in (IEnumerable)value)
							element.Add (new XElement ("item", converter.ConvertToString (null, CultureInfo.InvariantCulture, item)));
					root.Add (element);
				} else if (value != null) {
					root.Add (new XElement (member.Name, TypeDescriptor.GetConverter (type).ConvertToString (null, CultureInfo.InvariantCulture, value)));
				}
			}
			var directory = Path.GetDirectoryName (XmlConfigurationFile);
			if (!string.IsNullOrEmpty (directory))
				Directory.CreateDirectory (directory);
			new XDocument (root).Save (XmlConfigurationFile);
			return true;
		}

		private static IEnumerable<MemberInfo> Members (Type type)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			return type.GetFields (flags).Where (f => !f.IsInitOnly).Cast<MemberInfo> ()
				.Concat (type.GetProperties (flags).Where (p => p.CanRead && p.CanWrite && p.GetIndexParameters ().Length == 0));
		}

		private static Type MemberType (MemberInfo member)
		{
			var field = member as FieldInfo;
			return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
		}

		private static object GetValue (MemberInfo member, object target)
		{
			var field = member as FieldInfo;
			return field != null ? field.GetValue (target) : ((PropertyInfo)member).GetValue (target, null);
		}

		private static void SetValue (MemberInfo member, object target, object value)
		{
			var field = member as FieldInfo;
			if (field != null)
				field.SetValue (target, value);
			else
				((PropertyInfo)member).SetValue (target, value, null);
		}

		/// <summary>The item type of a List&lt;T&gt; (or IList&lt;T&gt;) member, else null.</summary>
		private static Type ListItemType (Type type)
		{
			if (type.IsGenericType && (type.GetGenericTypeDefinition () == typeof(List<>) || type.GetGenericTypeDefinition () == typeof(IList<>)))
				return type.GetGenericArguments () [0];
			return null;
		}
	}
}
