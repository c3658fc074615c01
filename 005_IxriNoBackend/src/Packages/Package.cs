/*
 * Describes a package by category, optional subcategory, optional version and name, and rejects
 * strings with other characters when it is built. Equality and hashing ignore letter case in the
 * three strings but compare versions exactly, so packages that differ only in case work as the
 * same dictionary key. ToString joins the parts that are present with '~', in the order category,
 * subcategory, version, name.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace IxriNo.Backend.Packages
{
    public class Package : IEquatable<Package>
    {
        public string Name { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public Version Version { get; }

        /// <summary>
        /// Name and category are required and must pass the character check. Subcategory may be
        /// null, but if given it must pass the same check. Version is stored as given, including
        /// null.
        /// </summary>
        public Package(string name, string category, string subCategory = null, Version version = null)
        {
            if (name == null || !ValidatePackageString(name))
                throw new ArgumentException($"The name must only contain alphanumerics, spaces, brackets, square brackets, dashes and periods. Found '{name}'", nameof(name));
            if (category == null || !ValidatePackageString(category))
                throw new ArgumentException($"The category must only contain alphanumerics, spaces, brackets, square brackets, dashes and periods. Found '{category}'", nameof(category));
            if (subCategory != null && !ValidatePackageString(subCategory))
                throw new ArgumentException($"The subCategory must only contain alphanumerics, spaces, brackets, square brackets, dashes and periods. Found '{subCategory}'", nameof(subCategory));

            Name = name;
            Category = category;
            SubCategory = subCategory;
            Version = version;
        }

        private static bool ValidatePackageString(string value)
        {
            // The pattern is anchored at both ends and uses '+', so an empty string fails.
            // IgnoreCase lets the a-z class match capitals too. Callers catch null before this
            // runs.
            return Regex.IsMatch(value, @"^[a-z0-9\(\)\[\]\-._ ]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }



        // Equality overrides and IEquatable implementation
        public override bool Equals(object obj) => Equals(obj as Package);
        public bool Equals(Package other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Version is compared with ==, which compares System.Version values and treats two
            // nulls as equal. A null SubCategory matches only another null.
            return string.Equals(other.Category, Category, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(other.SubCategory, SubCategory, StringComparison.OrdinalIgnoreCase) &&
                   other.Version == Version &&
                   string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Hashing ignores case in the strings, matching equality.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(Category), SubCategory == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(SubCategory), Version, StringComparer.OrdinalIgnoreCase.GetHashCode(Name));


        /// <summary>
        /// Example: category 'Games', no subcategory, version 1.2.3 and name 'Core' give
        /// 'Games~1.2.3~Core'.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(Category);

            if (SubCategory != null)
            {
                sb.Append('~');
                sb.Append(SubCategory);
            }

            if (Version != null)
            {
                sb.Append('~');
                sb.Append(Version);
            }

            sb.Append('~');
            sb.Append(Name);

            return sb.ToString();
        }
    }
}
