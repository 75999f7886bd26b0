/*
 * Turns a DateTime, or a string that DateTime.TryParse accepts under the current culture, into its
 * four-digit year string; any other type or an unparseable string yields
 * MetaStringMaker.META_NULL.
 */
using System;

namespace Caldafen.Bigbox.Converters {
    public abstract class AbstractMetaDtYearConverter : AbstractMetaConverter {
        protected override object GrabMeta(object value) {
            bool   success = true;
            DateTime dt = DateTime.MinValue;
            if (value is DateTime) {
                dt = (DateTime)value;
            }
            else if (value is string) {
                success = DateTime.TryParse((string) value, out dt);
            }
            else {
                success = false;
            }

            if (!success) { return MetaStringMaker.META_NULL; }

            return dt.ToString("yyyy");
        }
    }
}
