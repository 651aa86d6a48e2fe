/*
 * Stand-in for the Squirrel.Windows update framework (NuGet.SemanticVersion, as Squirrel hands it
 * out): a release version such as 1.2.3, compared number by number.
 */
using System;

namespace NuGet
{
    public class SemanticVersion : IComparable<SemanticVersion>, IComparable
    {
        private readonly string _text;

        public SemanticVersion(string version)
        {
            _text = version;
            Version = Version.Parse(version.Split('-')[0]);
        }

        public Version Version { get; }

        public static SemanticVersion TryParse(string version) =>
            Version.TryParse(version?.Split('-')[0], out _) ? new SemanticVersion(version) : null;

        public int CompareTo(SemanticVersion other) => other == null ? 1 : Version.CompareTo(other.Version);

        public int CompareTo(object obj) => CompareTo(obj as SemanticVersion);

        public static bool operator >(SemanticVersion a, SemanticVersion b) => a != null && a.CompareTo(b) > 0;

        public static bool operator <(SemanticVersion a, SemanticVersion b) => b > a;

        public override string ToString() => _text;
    }
}
