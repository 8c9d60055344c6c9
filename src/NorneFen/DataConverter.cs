/*
 * Defines named converter components, plus an extension that runs a value through a chain of them
 * looked up by name in the DataManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public abstract class DataConverter : MonoBehaviour, IKeySelection
    {
        public string converterName;

        public abstract object Convert(object value);

        /// <summary>
        /// Both selection members return converterName, so a converter is keyed and chosen by its
        /// name.
        /// </summary>
        public string selectionKey
        {
            get { return converterName; }
        }

        public object selectionValue
        {
            get { return converterName; }
        }
    }

    public static class DataConverterExtension
    {
        /// <summary>
        /// Converters run in list order, each taking the previous output, so names A then B give
        /// B.Convert(A.Convert(value)). An unknown name is logged and skipped, leaving the value
        /// unchanged. A null input or null intermediate result returns null at once.
        /// </summary>
        public static object Convert(this object value, List<string> converters)
        {
            if (value == null)
            {
                return null;
            }

            for (int i = 0; i < converters.Count; i++)
            {
                DataConverter converter = DataManager.instance.GetDataConverter(converters[i]);
                if (! converter)
                {
                    LogMon.LogError("DataConverterExtension.Convert() error : can't find DataConverter(" + converters[i] + ") !!!");
                    continue ;
                }

                value = converter.Convert(value);
                if (value == null)
                {
                    return null;
                }
            }

            return value;
        }
    }
}
