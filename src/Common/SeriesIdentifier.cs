namespace Renlerio.Common
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Identifies a configurator series within a publish set. One string carries both parts as
    /// "publishSetId:seriesId", for example "3:BIKES" is series BIKES of publish set 3.
    /// </summary>
    public sealed class SeriesIdentifier : IEquatable<SeriesIdentifier>
    {
        /// <summary>
        /// The identifier of no series: publish set 0 and an empty series id.
        /// </summary>
        public static readonly SeriesIdentifier Unspecified = new SeriesIdentifier(null);

        /// <summary>
        /// Null, empty or blank text gives Unspecified; text that is not "number:id" throws
        /// FormatException.
        /// </summary>
        public SeriesIdentifier(string seriesIdentifier)
        {
            if (string.IsNullOrWhiteSpace(seriesIdentifier))
            {
                SeriesId = string.Empty;
                return;
            }

            var separator = seriesIdentifier.IndexOf(':');
            int publishSetId;
            if (separator < 1 || separator == seriesIdentifier.Length - 1 ||
                !int.TryParse(seriesIdentifier.Substring(0, separator), NumberStyles.None, CultureInfo.InvariantCulture, out publishSetId))
            {
                throw new FormatException("A series identifier takes the form 'publishSetId:seriesId': " + seriesIdentifier);
            }

            PublishSetId = publishSetId;
            SeriesId = seriesIdentifier.Substring(separator + 1);
        }

        /// <summary>
        /// Gets the publish set the series belongs to.
        /// </summary>
        public int PublishSetId { get; }

        /// <summary>
        /// Gets the series id within the publish set.
        /// </summary>
        public string SeriesId { get; }

        public bool Equals(SeriesIdentifier other)
        {
            return !ReferenceEquals(other, null) && PublishSetId == other.PublishSetId && string.Equals(SeriesId, other.SeriesId, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SeriesIdentifier);
        }

        public override int GetHashCode()
        {
            return PublishSetId ^ StringComparer.OrdinalIgnoreCase.GetHashCode(SeriesId);
        }

        public static bool operator ==(SeriesIdentifier left, SeriesIdentifier right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(SeriesIdentifier left, SeriesIdentifier right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return PublishSetId + ":" + SeriesId;
        }
    }
}
