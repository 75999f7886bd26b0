/*
 * Base for one-way WPF converters: Convert maps null, or a value whose ToString is empty, to
 * MetaStringMaker.META_NULL and passes everything else to GrabMeta, which subclasses override and
 * which otherwise returns the value unchanged. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Caldafen.Bigbox.Converters {
    public abstract class AbstractMetaConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null || value.ToString() == string.Empty) { return MetaStringMaker.META_NULL; }
            return GrabMeta(value);
        }

        // ReSharper disable once UnusedMember.Global
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)                 { throw new NotImplementedException(); }

        protected virtual object GrabMeta(object value) {
            return value;
        }
    }
}
