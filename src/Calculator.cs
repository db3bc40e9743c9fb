/*
 * Evaluates math expression strings with a single shared parser, which is created the first time
 * Instance is read.
 */
using info.lundin.math;
using System;
using System.Collections;

namespace Blur
{
    public class Calculator
    {
        private static Calculator _instance;

        public static Calculator Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Calculator();
                return _instance;
            }
        }
        
        private ExpressionParser parser;
        private double cache;

        private Calculator()
        {
            parser = new info.lundin.math.ExpressionParser();
        }

        /// <summary>
        /// Empty or null input gives 0. If Parse throws, the previous result is still in cache and
        /// is returned again; for example, "2*3" gives 6, and a following input that fails also
        /// gives 6.
        /// </summary>
        public double Calculate(string expression)
        {
            if (string.IsNullOrEmpty(expression))
                cache = 0;
            else
                try
                {
                    cache = parser.Parse(expression);
                }
                catch (Exception) { }
            return cache;
        }
    }
}
