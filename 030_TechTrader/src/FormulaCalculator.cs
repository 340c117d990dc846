/*
 * Wraps the native CalculateFormula export of FormulaTool.dll and passes the verification string,
 * formula and two values through unchanged, returning its double result.
 */
using System;
using System.Runtime.InteropServices;

namespace TechTrader
{
    class FormulaCalculator : IDisposable
    {
        /// <summary>
        /// Strings are marshalled as ANSI by default, and the DLL is loaded on the first call.
        /// </summary>
        [DllImport("FormulaTool.dll", EntryPoint = "CalculateFormula", CallingConvention = CallingConvention.Cdecl)]
        static extern double CalculateFormula(string strVerify, string strFormula, double dbValA, double dbValB);

        public FormulaCalculator() { }
        #region Implement IDispose
        public void Dispose()
        {
            Dispose(false);
        }
        /// <summary>
        /// Ignores its flag and only suppresses finalization, since the class holds no fields to
        /// release.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            System.GC.SuppressFinalize(this);
        }
        ~FormulaCalculator()
        {
            Dispose(false);
        }
        #endregion

        public double Calculate(string strVerify, string strFormula, double dbValA, double dbValB)
        {
            return CalculateFormula(strVerify, strFormula, dbValA, dbValB);
        }
    }
}
