/*
 * Provides two helpers for XML-file stores: appending an element to a document's root, and reading
 * a child element as a typed value.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using log4net;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Persistent
{
    public class XMLAccessor
    {
        /// <summary>
        /// Loads and saves the whole file. Any failure surfaces as an exception, so true only means
        /// the steps completed.
        /// </summary>
        protected bool InsertObject(string xmlFile, object entity)
        {
            var xmlDoc = Helper.LoadSafely(xmlFile);
            xmlDoc.Root.Add(entity);
            Helper.SaveSafetly(xmlDoc, xmlFile);
            return true;
        }

        /// <summary>
        /// Converts the text through TypeDescriptor with invariant culture. For example, "3" gives
        /// 3 for int, while a missing child or "abc" gives default(T): 0 or null.
        /// </summary>
        protected T GetValue<T>(XContainer node, XName name)
        {
            var element = node.Element(name);
            if (element == null) return default(T);
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(element.Value);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
