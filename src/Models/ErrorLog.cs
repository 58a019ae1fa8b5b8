/*
 * Holds one row of the error list as plain strings: the display colour and font weight, plus the
 * source, object and error text.
 */
using Manager.ViewModels;
using System;
using System.Windows;

namespace Manager.Models
{
    public class ErrorLog
    {
        private string _colour;
        public string Colour { get { return _colour; } set { _colour = value; } }

        /// <summary>
        /// FontWeight starts as "Normal". The other strings stay null until they are assigned.
        /// </summary>
        private string _weight = "Normal";
        public string FontWeight { get { return _weight; } set { _weight = value; } }

        private string _source;
        public string Source { get { return _source; } set { _source = value; } }

        private string _object;
        public string Object { get { return _object; } set { _object = value; } }

        private string _error;
        public string Error { get { return _error; } set { _error = value; } }
    }
}
