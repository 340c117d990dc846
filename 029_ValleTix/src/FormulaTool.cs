/*
 * Wraps a cdecl function exported by FormulaTool.dll that evaluates a formula string against two
 * double values; the disposal members only suppress finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace ValleTix
{
    internal class FormulaTool : System.IDisposable
    {
        //檢查公式用
        [DllImport("FormulaTool.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern double CalculateFormula(string strVerify, string strFormula, double dbValA, double dbValB);

        public FormulaTool()
        {
        }

        public void Dispose()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool bDisposing)
        {
            // The class holds no handle of its own, so this is the only work done on dispose.
            GC.SuppressFinalize(this);
        }

        ~FormulaTool()
        {
            Dispose(false);
        }

        public double Calculate(string strVerify, string strFormula, double dbValA, double dbValB)
        {

            // Passes all four arguments unchanged to the native function and returns its result.
            return CalculateFormula(strVerify, strFormula, dbValA, dbValB);
        }

    }
}
