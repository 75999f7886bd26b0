/*
 * Base for one-way multi-binding converters: Convert calls the subclass's GrabMeta only when the
 * values array is non-null and its length equals QueryExpectedValueCount, so GrabMeta can index
 * the array without checking; otherwise it returns MetaStringMaker.META_NULL. ConvertBack always
 * throws.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Caldafen.Bigbox.Converters {
    public abstract class AbstractMultiMetaConverter : IMultiValueConverter {
        protected abstract object GrabMeta(object[] values);
        protected abstract int QueryExpectedValueCount();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (values != null && values.Count() == this.QueryExpectedValueCount()) {
                return this.GrabMeta(values);
            }
            else {
                return MetaStringMaker.META_NULL;
            }
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
    }
}
