/*
 * Carries position-analysis results. The collection is a dictionary from a decimal key to one
 * result row, extended with an integer Shock and an untyped State value. Each row holds a symbol,
 * prices, profit and loss figures and option sensitivities as decimals.
 */
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 俱都追踪数据
    /// </summary>
    public class PositionAnalyzerDataCollection : Dictionary<decimal, PositionAnalyzerData>
    {
        public int Shock { get; set; }
        /// <summary>
        /// Typed as object, so readers must cast it to whatever the producer stored.
        /// </summary>
        public object State { get; set; }
    }
    /// <summary>
    /// 俱都追踪数据
    /// </summary>
    public class PositionAnalyzerData
    {
        public string Symbol { get; set; }
        public decimal GapPercent { get; set; }
        public decimal UnderlyingPrice { get; set; }
        public decimal CurrentPNL { get; set; }
        public decimal ForwardPNL { get; set; }
        public decimal Delta { get; set; }
        public decimal Gamma { get; set; }
        public decimal Theta { get; set; }
        public decimal Vega { get; set; }
        public decimal Rho { get; set; }
        public decimal Theory { get; set; }

        public decimal Charm { get; set; }
        public decimal Vanna { get; set; }
        public decimal Vomma { get; set; }
        public decimal Speed { get; set; }
        public decimal Zomma { get; set; }
    }
}
