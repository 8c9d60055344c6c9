/*
 * Abstract component that formats a double with a format string; subclasses share one static
 * StringBuilder.
 */
using UnityEngine;
using System.Text;

namespace NorneFen.UI
{
    public abstract class DataDisplayFormat : MonoBehaviour
    {
        public string formatName;

        protected static StringBuilder sb = new StringBuilder();

        public abstract string ToString(double val, string format);
    }
}
