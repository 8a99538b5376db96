/*
 * Fills a CvaEntity from ini-style cva content by reflection. Each static Parse builds a private
 * parser around an IIniFile, either the one supplied or one built from raw lines, then walks every
 * section name. It strips spaces and underscores from the name and looks for a CvaEntity property
 * with that name. String properties receive the section's raw lines. A matching class-typed
 * property is filled by the type's own public Parse method or, if it has none, by copying values
 * into same-named string properties.
 */
using IXVEVO.Common.Utilities;
using IXVEVO.Common.Utilities.Interfaces;
using IXVEVO.Manageability.Core.Cva.Sections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Manageability.Core.Cva
{
    public class CvaParser
    {
        /// <summary>
        /// Positions of the key and the value inside each entry returned by GetKeyValues.
        /// </summary>
        private const int IdxKey = 0;
        private const int IdxValue = 1;

        private readonly IIniFile _iniParser;
        private readonly CvaEntity _cva;

        /// <summary>
        /// This method is used to parse a given Cva file.
        /// </summary>
        /// <param name="iniFile"></param>
        /// <returns>CvaEntity object that holds most of the information in the cva.cab file.</returns>
        public static CvaEntity Parse(IIniFile iniFile)
        {
            // The null content is ignored because the constructor prefers the supplied IIniFile.
            CvaParser parser = new CvaParser(null, iniFile);
            return parser.Parse();
        }

        /// <summary>
        /// This method is used to parse a given Cva content.
        /// </summary>
        /// <param name="content"></param>
        /// <returns>CvaEntity object that holds most of the information in the cva.cab file.</returns>
        public static CvaEntity Parse(string[] content)
        {
            CvaParser parser = new CvaParser(content, null);
            return parser.Parse();
        }

        /// <summary>
        /// It's the constructor of class CvaParser.
        /// We use IniFile to parse ini format files.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="iniFile"></param>
        private CvaParser(string[] content, IIniFile iniFile)
        {
            // The raw lines are wrapped in a new IniFile only when iniFile is null, so one of the
            // two arguments must carry the data.
            _iniParser = iniFile ?? new IniFile(content);
            _cva = new CvaEntity();
        }

        /// <summary>
        /// We parse the cva content baesd on the cva sections.
        /// </summary>
        /// <returns></returns>
        private CvaEntity Parse()
        {
            // A null section list gives back an entity with every property still null, not an
            // exception.
            var allSections = _iniParser.GetAllSections();
            if (allSections == null)
            {
                return _cva;
            }
            foreach (string section in allSections) ParseSection(section);

            return _cva;
        }

        private void ParseSection(string sectionName)
        {
            // Example: the header "Install_Execution" becomes "InstallExecution", which is then
            // compared with property names ignoring case.
            var mappedName = sectionName.Replace(" ", string.Empty).Replace("_", string.Empty);
            foreach (var property in _cva.GetType().GetProperties())
            {
                if (property.Name.Equals(mappedName, StringComparison.CurrentCultureIgnoreCase) &&
                    property.PropertyType.IsClass)
                {
                    if (property.PropertyType.Name.Equals(typeof(string).Name))
                    {
                        ParseSectionString(sectionName, property);
                    }
                    else if (property.PropertyType.Name.Equals(mappedName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The property's type name must also equal the mapped section name, and
                        // Activator.CreateInstance needs that type to have a public parameterless
                        // constructor.
                        ParseKeyValues(sectionName, property, Activator.CreateInstance(property.PropertyType));
                    }
                }
            }
        }

        private void ParseSectionString(string sectionName, System.Reflection.PropertyInfo cvaPropInfo)
        {
            var values = _iniParser.GetSection(sectionName, false, false);
            // Lines are joined with "\n" and trimmed at both ends; a missing section gives an
            // empty string, not null.
            cvaPropInfo.SetValue(_cva, values == null ? string.Empty : string.Join("\n", values).Trim());
        }

        private void ParseKeyValues(string sectionName, System.Reflection.PropertyInfo cvaPropInfo,
            object propInstance)
        {
            var keyValues = _iniParser.GetKeyValues(sectionName, true);
            // Matches only a public instance Parse that takes exactly IEnumerable<(string,
            // string)>, as DetailFileInformation and DevicesInfPath provide.
            var parseMethodInfo = propInstance.GetType().GetMethod("Parse",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
                System.Reflection.CallingConventions.Any,
                new[] { typeof(IEnumerable<(string, string)>) }, null);

            if (parseMethodInfo != null)
            {
                // An exception thrown inside the section's Parse comes out wrapped in a
                // TargetInvocationException, as with any reflective call.
                parseMethodInfo.Invoke(propInstance,
                    new object[] { keyValues.Select(kv => (kv[IdxKey], kv[IdxValue])).ToList() });
            }
            else
            {
                var properties = propInstance.GetType().GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    var propInfo = properties[i];
                    // Only string properties are filled, by key ignoring case; the break keeps the
                    // first entry when a key repeats, and properties with no matching key stay
                    // null.
                    foreach (var keyValue in keyValues.Where(kv =>
                        kv[IdxKey].Equals(propInfo.Name, StringComparison.CurrentCultureIgnoreCase) &&
                        propInfo.PropertyType == typeof(string)))
                    {
                        propInfo.SetValue(propInstance, keyValue[IdxValue]);
                        break;
                    }
                }
            }
            // The new instance replaces whatever the property held, so a later section with the
            // same mapped name overwrites an earlier one.
            cvaPropInfo.SetValue(_cva, propInstance);
        }
    }
}
