/*
 * Turns a batch of position-summary records into per-underlying objects that are published as
 * events, and removes cached positions for an account. SendPositionTracker splits its input on '|'
 * and parses each piece as a JSON object. For each record it converts scaled integer fields into
 * decimals and display strings on a new SumPosGreeks, files that under its Subkey in an
 * UnderlyingSumPosGreeks grouped by underlying, and publishes one tuple per group only after the
 * whole batch has parsed. RemovePositions edits either _grpacctpositions or _positions while
 * holding the writer side of _PositionLock, and uses ContainsAccountPart to find sub-account keys.
 * GetAccountKey derives an account key from the account's ToString.
 */
using Newtonsoft.Json;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using Puzzle.Predefine.Interfaces;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks.Dataflow;
using System.Net.Http;
#pragma warning disable CS0414

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {

        /// <summary>
        /// Decodes a '|'-separated list of JSON objects, each one position summary, into
        /// SumPosGreeks entries grouped by underlying key, then publishes each group. Parsing and
        /// publishing sit in one try block, so if any record fails, no group at all is published
        /// for that call. The exception goes to the log, not to the caller.
        /// </summary>
        public void SendPositionTracker(string posTrackerData)
        {
            try
            {
                // Groups are keyed by the raw Underly text, which may carry a broker prefix before
                // a colon. The prefix is split off only at publish time, so 'B1:ABC' and 'ABC'
                // form two separate groups.
                Dictionary<string, UnderlyingSumPosGreeks> dicUndlyPosGreeks = new Dictionary<string, UnderlyingSumPosGreeks>();
                // The split is purely textual, so a record must not contain '|' itself. Otherwise
                // the pieces are not valid JSON, the parse throws, and the batch is abandoned.
                string[] strs = posTrackerData.Split('|');
                foreach (string str in strs)
                {
                    // Without a target type the parser returns a JObject for an object and other
                    // token types for arrays or scalars. The two checks below skip anything that
                    // is null or is not an object.
                    object obj = JsonConvert.DeserializeObject(str);
                    if (obj == null)
                        continue;
                    JObject joPnt = obj as JObject;
                    if (joPnt == null)
                        continue;
                    // Underly and Subkey are required. If either property is absent, the JObject
                    // indexer yields null and ToString throws, which abandons the whole batch.
                    string undly = joPnt["Underly"].ToString();
                    string subKey = joPnt["Subkey"].ToString();

                    UnderlyingSumPosGreeks undlyGreeks = null;
                    // Get-or-create: the first record for an underlying creates its group, and
                    // later records with the same Underly add their summaries to that same group.
                    if (dicUndlyPosGreeks.ContainsKey(undly))
                    {
                        undlyGreeks = dicUndlyPosGreeks[undly];
                    }
                    else
                    {
                        undlyGreeks = new UnderlyingSumPosGreeks();
                        dicUndlyPosGreeks.Add(undly, undlyGreeks);
                    }

                    SumPosGreeks pg = new SumPosGreeks();
                    // The summary is registered before its fields are filled, so the group holds
                    // the very object that the steps below populate.
                    undlyGreeks.dctSummmary.Add(subKey, pg);

                    // Each money-like metric below follows one pattern. An absent property leaves
                    // the SumPosGreeks default. long.MinValue is treated as the no-value marker
                    // and gives zero plus an empty or dash string. Any other value is a
                    // fixed-point integer: it is divided by 10^10 for the decimal and passed
                    // unscaled to ConvertToDollarGreeksString for the text.
                    if (joPnt["EstCommission"] != null)
                    {
                        // The explicit JToken cast reads the value as a long. A value that can't
                        // be read that way throws and ends the batch before anything is published.
                        long estCommission = (long)joPnt["EstCommission"];
                        if (estCommission == long.MinValue)
                        {
                            pg.EstCommission = 0;
                            pg.EstCommissionString = "";
                        }
                        else
                        {
                            // Worked example: a raw EstCommission of 12345000000 becomes 1.2345,
                            // and -25000000000 becomes -2.5. The decimal literal makes this a
                            // decimal division, so no fraction is lost to integer division.
                            pg.EstCommission = estCommission / 10000000000m;
                            pg.EstCommissionString = ConvertToDollarGreeksString(estCommission);
                        }
                    }

                    // The three underlying-delta fields differ from every other metric in their
                    // missing-value text: they get '-' rather than an empty string. The decimal is
                    // still set to 0.
                    if (joPnt["Underly$Delta"] != null)
                    {
                        long UlDelta = (long)joPnt["Underly$Delta"];
                        if (UlDelta == long.MinValue)
                        {
                            pg.Underlying_D_Delta = 0;
                            pg.Underlying_D_DeltaString = "-";
                        }
                        else
                        {
                            pg.Underlying_D_Delta = UlDelta / 10000000000m;
                            pg.Underlying_D_DeltaString = ConvertToDollarGreeksString(UlDelta);
                        }
                    }

                    // Td-prefixed JSON names feed the matching Td properties. A raw 50000000000
                    // here becomes 5 and is formatted from the unscaled 50000000000.
                    if (joPnt["UnderlyTd$Delta"] != null)
                    {
                        long UlTdDelta = (long)joPnt["UnderlyTd$Delta"];
                        if (UlTdDelta == long.MinValue)
                        {
                            pg.Underlying_D_TdDelta = 0;
                            pg.Underlying_D_TdDeltaString = "-";
                        }
                        else
                        {
                            pg.Underlying_D_TdDelta = UlTdDelta / 10000000000m;
                            pg.Underlying_D_TdDeltaString = ConvertToDollarGreeksString(UlTdDelta);
                        }
                    }

                    // A Yd prefix in the JSON name maps onto the YdOrg properties, as
                    // UnderlyYd$Delta maps to Underlying_D_YdOrgDelta. The same renaming holds for
                    // the Yd blocks of delta, gamma, theta, vega, rho, time value and PnL below.
                    if (joPnt["UnderlyYd$Delta"] != null)
                    {
                        long UlYdDelta = (long)joPnt["UnderlyYd$Delta"];
                        if (UlYdDelta == long.MinValue)
                        {
                            pg.Underlying_D_YdOrgDelta = 0;
                            pg.Underlying_D_YdOrgDeltaString = "-";
                        }
                        else
                        {
                            pg.Underlying_D_YdOrgDelta = UlYdDelta / 10000000000m;
                            pg.Underlying_D_YdOrgDeltaString = ConvertToDollarGreeksString(UlYdDelta);
                        }
                    }

                    // Position-level dollar delta, together with its Td and Yd counterparts, uses
                    // an empty string as its missing-value text, unlike the underlying delta
                    // above.
                    if (joPnt["$Delta"] != null)
                    {
                        long Delta = (long)joPnt["$Delta"];
                        if (Delta == long.MinValue)
                        {
                            pg.D_Delta = 0;
                            pg.D_DeltaString = "";
                        }
                        else
                        {
                            pg.D_Delta = Delta / 10000000000m;
                            pg.D_DeltaString = ConvertToDollarGreeksString(Delta);
                        }
                    }

                    // Same scaling as the total delta: raw -7500000000 becomes -0.75.
                    if (joPnt["Td$Delta"] != null)
                    {
                        long TdDelta = (long)joPnt["Td$Delta"];
                        if (TdDelta == long.MinValue)
                        {
                            pg.D_TdDelta = 0;
                            pg.D_TdDeltaString = "";
                        }
                        else
                        {
                            pg.D_TdDelta = TdDelta / 10000000000m;
                            pg.D_TdDeltaString = ConvertToDollarGreeksString(TdDelta);
                        }
                    }
                    // Yd$Delta goes into the YdOrg delta properties, following the renaming rule.
                    if (joPnt["Yd$Delta"] != null)
                    {
                        long YdDelta = (long)joPnt["Yd$Delta"];
                        if (YdDelta == long.MinValue)
                        {
                            pg.D_YdOrgDelta = 0;
                            pg.D_YdOrgDeltaString = "";
                        }
                        else
                        {
                            pg.D_YdOrgDelta = YdDelta / 10000000000m;
                            pg.D_YdOrgDeltaString = ConvertToDollarGreeksString(YdDelta);
                        }
                    }

                    // Dollar gamma follows the common pattern. Total, Td and Yd each have their
                    // own block and are independent, so any subset may be present in a record.
                    if (joPnt["$Gamma"] != null)
                    {
                        long Gamma = (long)joPnt["$Gamma"];
                        if (Gamma == long.MinValue)
                        {
                            pg.D_Gamma = 0;
                            pg.D_GammaString = "";
                        }
                        else
                        {
                            pg.D_Gamma = Gamma / 10000000000m;
                            pg.D_GammaString = ConvertToDollarGreeksString(Gamma);
                        }
                    }

                    // Td gamma: absent leaves the default, long.MinValue gives 0 and an empty
                    // string, anything else is scaled by 10^10.
                    if (joPnt["Td$Gamma"] != null)
                    {
                        long TdGamma = (long)joPnt["Td$Gamma"];
                        if (TdGamma == long.MinValue)
                        {
                            pg.D_TdGamma = 0;
                            pg.D_TdGammaString = "";
                        }
                        else
                        {
                            pg.D_TdGamma = TdGamma / 10000000000m;
                            pg.D_TdGammaString = ConvertToDollarGreeksString(TdGamma);
                        }
                    }

                    // Yd$Gamma feeds the YdOrg gamma properties.
                    if (joPnt["Yd$Gamma"] != null)
                    {
                        long YdGamma = (long)joPnt["Yd$Gamma"];
                        if (YdGamma == long.MinValue)
                        {
                            pg.D_YdOrgGamma = 0;
                            pg.D_YdOrgGammaString = "";
                        }
                        else
                        {
                            pg.D_YdOrgGamma = YdGamma / 10000000000m;
                            pg.D_YdOrgGammaString = ConvertToDollarGreeksString(YdGamma);
                        }
                    }

                    // The 1Pct gamma variants get no extra factor beyond the 10^10 scale. The
                    // speed fields further down are the only ones with an additional divisor.
                    if (joPnt["1Pct$Gamma"] != null)
                    {
                        long pct1Gamma = (long)joPnt["1Pct$Gamma"];
                        if (pct1Gamma == long.MinValue)
                        {
                            pg.D_1PctGamma = 0;
                            pg.D_1PctGammaString = "";
                        }
                        else
                        {
                            pg.D_1PctGamma = pct1Gamma / 10000000000m;
                            pg.D_1PctGammaString = ConvertToDollarGreeksString(pct1Gamma);
                        }
                    }
                    // The Td form of the 1Pct gamma, handled like the rest.
                    if (joPnt["1PctTd$Gamma"] != null)
                    {
                        long pct1TdGamma = (long)joPnt["1PctTd$Gamma"];
                        if (pct1TdGamma == long.MinValue)
                        {
                            pg.D_1PctTdGamma = 0;
                            pg.D_1PctTdGammaString = "";
                        }
                        else
                        {
                            pg.D_1PctTdGamma = pct1TdGamma / 10000000000m;
                            pg.D_1PctTdGammaString = ConvertToDollarGreeksString(pct1TdGamma);
                        }
                    }
                    // 1PctYd$Gamma maps onto the 1Pct YdOrg gamma properties.
                    if (joPnt["1PctYd$Gamma"] != null)
                    {
                        long pct1YdGamma = (long)joPnt["1PctYd$Gamma"];
                        if (pct1YdGamma == long.MinValue)
                        {
                            pg.D_1PctYdOrgGamma = 0;
                            pg.D_1PctYdOrgGammaString = "";
                        }
                        else
                        {
                            pg.D_1PctYdOrgGamma = pct1YdGamma / 10000000000m;
                            pg.D_1PctYdOrgGammaString = ConvertToDollarGreeksString(pct1YdGamma);
                        }
                    }

                    // Dollar theta and its Td and Yd forms follow the common pattern. Negative raw
                    // values keep their sign through the division.
                    if (joPnt["$Theta"] != null)
                    {
                        long Theta = (long)joPnt["$Theta"];
                        if (Theta == long.MinValue)
                        {
                            pg.D_Theta = 0;
                            pg.D_ThetaString = "";
                        }
                        else
                        {
                            pg.D_Theta = Theta / 10000000000m;
                            pg.D_ThetaString = ConvertToDollarGreeksString(Theta);
                        }
                    }

                    // Td theta: raw 1000000000 becomes 0.1.
                    if (joPnt["Td$Theta"] != null)
                    {
                        long TdTheta = (long)joPnt["Td$Theta"];
                        if (TdTheta == long.MinValue)
                        {
                            pg.D_TdTheta = 0;
                            pg.D_TdThetaString = "";
                        }
                        else
                        {
                            pg.D_TdTheta = TdTheta / 10000000000m;
                            pg.D_TdThetaString = ConvertToDollarGreeksString(TdTheta);
                        }
                    }

                    // Yd$Theta feeds the YdOrg theta properties.
                    if (joPnt["Yd$Theta"] != null)
                    {
                        long YdTheta = (long)joPnt["Yd$Theta"];
                        if (YdTheta == long.MinValue)
                        {
                            pg.D_YdOrgTheta = 0;
                            pg.D_YdOrgThetaString = "";
                        }
                        else
                        {
                            pg.D_YdOrgTheta = YdTheta / 10000000000m;
                            pg.D_YdOrgThetaString = ConvertToDollarGreeksString(YdTheta);
                        }
                    }

                    // Dollar vega and its Td and Yd forms follow the common pattern.
                    if (joPnt["$Vega"] != null)
                    {
                        long Vega = (long)joPnt["$Vega"];
                        if (Vega == long.MinValue)
                        {
                            pg.D_Vega = 0;
                            pg.D_VegaString = "";
                        }
                        else
                        {
                            pg.D_Vega = Vega / 10000000000m;
                            pg.D_VegaString = ConvertToDollarGreeksString(Vega);
                        }
                    }

                    // Td vega, scaled by 10^10.
                    if (joPnt["Td$Vega"] != null)
                    {
                        long TdVega = (long)joPnt["Td$Vega"];
                        if (TdVega == long.MinValue)
                        {
                            pg.D_TdVega = 0;
                            pg.D_TdVegaString = "";
                        }
                        else
                        {
                            pg.D_TdVega = TdVega / 10000000000m;
                            pg.D_TdVegaString = ConvertToDollarGreeksString(TdVega);
                        }
                    }

                    // Yd$Vega feeds the YdOrg vega properties.
                    if (joPnt["Yd$Vega"] != null)
                    {
                        long YdVega = (long)joPnt["Yd$Vega"];
                        if (YdVega == long.MinValue)
                        {
                            pg.D_YdOrgVega = 0;
                            pg.D_YdOrgVegaString = "";
                        }
                        else
                        {
                            pg.D_YdOrgVega = YdVega / 10000000000m;
                            pg.D_YdOrgVegaString = ConvertToDollarGreeksString(YdVega);
                        }
                    }

                    // No square root is taken here. The Sqrt-named values arrive as fixed-point
                    // integers and are scaled exactly like plain vega.
                    if (joPnt["Sqrt$Vega"] != null)
                    {
                        long SqrtVega = (long)joPnt["Sqrt$Vega"];
                        if (SqrtVega == long.MinValue)
                        {
                            pg.D_SqrtVega = 0;
                            pg.D_SqrtVegaString = "";
                        }
                        else
                        {
                            pg.D_SqrtVega = SqrtVega / 10000000000m;
                            pg.D_SqrtVegaString = ConvertToDollarGreeksString(SqrtVega);
                        }
                    }

                    // The Td form of the Sqrt vega, handled like the rest.
                    if (joPnt["TdSqrt$Vega"] != null)
                    {
                        long TdSqrtVega = (long)joPnt["TdSqrt$Vega"];
                        if (TdSqrtVega == long.MinValue)
                        {
                            pg.D_TdSqrtVega = 0;
                            pg.D_TdSqrtVegaString = "";
                        }
                        else
                        {
                            pg.D_TdSqrtVega = TdSqrtVega / 10000000000m;
                            pg.D_TdSqrtVegaString = ConvertToDollarGreeksString(TdSqrtVega);
                        }
                    }
                    // YdSqrt$Vega feeds D_YdSqrtVega directly, without the YdOrg renaming used by
                    // the other Yd fields.
                    if (joPnt["YdSqrt$Vega"] != null)
                    {
                        long YdSqrtVega = (long)joPnt["YdSqrt$Vega"];
                        if (YdSqrtVega == long.MinValue)
                        {
                            pg.D_YdSqrtVega = 0;
                            pg.D_YdSqrtVegaString = "";
                        }
                        else
                        {
                            pg.D_YdSqrtVega = YdSqrtVega / 10000000000m;
                            pg.D_YdSqrtVegaString = ConvertToDollarGreeksString(YdSqrtVega);
                        }
                    }

                    // Dollar rho and its Td and Yd forms follow the common pattern.
                    if (joPnt["$Rho"] != null)
                    {
                        long Rho = (long)joPnt["$Rho"];
                        if (Rho == long.MinValue)
                        {
                            pg.D_Rho = 0;
                            pg.D_RhoString = "";
                        }
                        else
                        {
                            pg.D_Rho = Rho / 10000000000m;
                            pg.D_RhoString = ConvertToDollarGreeksString(Rho);
                        }
                    }

                    // Td rho, scaled by 10^10.
                    if (joPnt["Td$Rho"] != null)
                    {
                        long TdRho = (long)joPnt["Td$Rho"];
                        if (TdRho == long.MinValue)
                        {
                            pg.D_TdRho = 0;
                            pg.D_TdRhoString = "";
                        }
                        else
                        {
                            pg.D_TdRho = TdRho / 10000000000m;
                            pg.D_TdRhoString = ConvertToDollarGreeksString(TdRho);
                        }
                    }
                    // Yd$Rho feeds the YdOrg rho properties.
                    if (joPnt["Yd$Rho"] != null)
                    {
                        long YdRho = (long)joPnt["Yd$Rho"];
                        if (YdRho == long.MinValue)
                        {
                            pg.D_YdOrgRho = 0;
                            pg.D_YdOrgRhoString = "";
                        }
                        else
                        {
                            pg.D_YdOrgRho = YdRho / 10000000000m;
                            pg.D_YdOrgRhoString = ConvertToDollarGreeksString(YdRho);
                        }
                    }

                    // Charm is read only as a total and a Td value. A Yd charm property, if sent,
                    // is ignored because nothing here reads it.
                    if (joPnt["$Charm"] != null)
                    {
                        long Charm = (long)joPnt["$Charm"];
                        if (Charm == long.MinValue)
                        {
                            pg.D_Charm = 0;
                            pg.D_CharmString = "";
                        }
                        else
                        {
                            pg.D_Charm = Charm / 10000000000m;
                            pg.D_CharmString = ConvertToDollarGreeksString(Charm);
                        }
                    }
                    // Td charm, scaled by 10^10.
                    if (joPnt["Td$Charm"] != null)
                    {
                        long TdCharm = (long)joPnt["Td$Charm"];
                        if (TdCharm == long.MinValue)
                        {
                            pg.D_TdCharm = 0;
                            pg.D_TdCharmString = "";
                        }
                        else
                        {
                            pg.D_TdCharm = TdCharm / 10000000000m;
                            pg.D_TdCharmString = ConvertToDollarGreeksString(TdCharm);
                        }
                    }

                    // Vanna is read as total, Td, 1Pct and 1PctTd values, with no Yd form.
                    if (joPnt["$Vanna"] != null)
                    {
                        long Vanna = (long)joPnt["$Vanna"];
                        if (Vanna == long.MinValue)
                        {
                            pg.D_Vanna = 0;
                            pg.D_VannaString = "";
                        }
                        else
                        {
                            pg.D_Vanna = Vanna / 10000000000m;
                            pg.D_VannaString = ConvertToDollarGreeksString(Vanna);
                        }
                    }
                    // Td vanna: raw 30000000000 becomes 3.
                    if (joPnt["Td$Vanna"] != null)
                    {
                        long TdVanna = (long)joPnt["Td$Vanna"];
                        if (TdVanna == long.MinValue)
                        {
                            pg.D_TdVanna = 0;
                            pg.D_TdVannaString = "";
                        }
                        else
                        {
                            pg.D_TdVanna = TdVanna / 10000000000m;
                            pg.D_TdVannaString = ConvertToDollarGreeksString(TdVanna);
                        }
                    }
                    // The 1Pct vanna, with no extra factor beyond the 10^10 scale.
                    if (joPnt["1Pct$Vanna"] != null)
                    {
                        long pct1Vanna = (long)joPnt["1Pct$Vanna"];
                        if (pct1Vanna == long.MinValue)
                        {
                            pg.D_1PctVanna = 0;
                            pg.D_1PctVannaString = "";
                        }
                        else
                        {
                            pg.D_1PctVanna = pct1Vanna / 10000000000m;
                            pg.D_1PctVannaString = ConvertToDollarGreeksString(pct1Vanna);
                        }
                    }

                    // The Td form of the 1Pct vanna.
                    if (joPnt["1PctTd$Vanna"] != null)
                    {
                        long pct1TdVanna = (long)joPnt["1PctTd$Vanna"];
                        if (pct1TdVanna == long.MinValue)
                        {
                            pg.D_1PctTdVanna = 0;
                            pg.D_1PctTdVannaString = "";
                        }
                        else
                        {
                            pg.D_1PctTdVanna = pct1TdVanna / 10000000000m;
                            pg.D_1PctTdVannaString = ConvertToDollarGreeksString(pct1TdVanna);
                        }
                    }

                    // Vomma is read only as a total and a Td value.
                    if (joPnt["$Vomma"] != null)
                    {
                        long Vomma = (long)joPnt["$Vomma"];
                        if (Vomma == long.MinValue)
                        {
                            pg.D_Vomma = 0;
                            pg.D_VommaString = "";
                        }
                        else
                        {
                            pg.D_Vomma = Vomma / 10000000000m;
                            pg.D_VommaString = ConvertToDollarGreeksString(Vomma);
                        }
                    }

                    // Td vomma, scaled by 10^10.
                    if (joPnt["Td$Vomma"] != null)
                    {
                        long TdVomma = (long)joPnt["Td$Vomma"];
                        if (TdVomma == long.MinValue)
                        {
                            pg.D_TdVomma = 0;
                            pg.D_TdVommaString = "";
                        }
                        else
                        {
                            pg.D_TdVomma = TdVomma / 10000000000m;
                            pg.D_TdVommaString = ConvertToDollarGreeksString(TdVomma);
                        }
                    }

                    if (joPnt["$Speed"] != null)
                    {
                        long Speed = (long)joPnt["$Speed"];
                        if (Speed == long.MinValue)
                        {
                            pg.D_Speed = 0;
                            pg.D_SpeedString = "";
                        }
                        else
                        {
                            // Speed alone is divided by 100 before the usual 10^10 scaling, and
                            // the reduced integer is what ConvertToDollarGreeksString formats.
                            // Example: 98765400000000 becomes 987654000000 and then 98.7654.
                            // Integer division truncates toward zero, so 1234567 drops its last
                            // two digits to 12345, and -1234567 becomes -12345.
                            long tmp1 = Speed;
                            tmp1 = tmp1 == long.MinValue ? tmp1 : tmp1 / 100;
                            pg.D_Speed = tmp1 / 10000000000m;
                            pg.D_SpeedString = ConvertToDollarGreeksString(tmp1);
                        }
                    }

                    if (joPnt["Td$Speed"] != null)
                    {
                        long TdSpeed = (long)joPnt["Td$Speed"];
                        if (TdSpeed == long.MinValue)
                        {
                            pg.D_TdSpeed = 0;
                            pg.D_TdSpeedString = "";
                        }
                        else
                        {
                            // TdSpeed gets the same extra division by 100 as Speed before the
                            // decimal scaling and the string conversion.
                            long tmp2 = TdSpeed;
                            tmp2 = tmp2 == long.MinValue ? tmp2 : tmp2 / 100;
                            pg.D_TdSpeed = tmp2 / 10000000000m;
                            pg.D_TdSpeedString = ConvertToDollarGreeksString(tmp2);
                        }
                    }

                    // Zomma and Td zomma use the common pattern with no extra divisor.
                    if (joPnt["$Zomma"] != null)
                    {
                        long Zomma = (long)joPnt["$Zomma"];
                        if (Zomma == long.MinValue)
                        {
                            pg.D_Zomma = 0;
                            pg.D_ZommaString = "";
                        }
                        else
                        {
                            pg.D_Zomma = Zomma / 10000000000m;
                            pg.D_ZommaString = ConvertToDollarGreeksString(Zomma);
                        }
                    }

                    // Td zomma, scaled by 10^10.
                    if (joPnt["Td$Zomma"] != null)
                    {
                        long TdZomma = (long)joPnt["Td$Zomma"];
                        if (TdZomma == long.MinValue)
                        {
                            pg.D_TdZomma = 0;
                            pg.D_TdZommaString = "";
                        }
                        else
                        {
                            pg.D_TdZomma = TdZomma / 10000000000m;
                            pg.D_TdZommaString = ConvertToDollarGreeksString(TdZomma);
                        }
                    }

                    // TimeValue feeds the Total-prefixed time-value properties, while TdTimeValue
                    // and YdTimeValue feed the Td and YdOrg ones.
                    if (joPnt["TimeValue"] != null)
                    {
                        long TimeValue = (long)joPnt["TimeValue"];
                        if (TimeValue == long.MinValue)
                        {
                            pg.TotalTimeValue = 0;
                            pg.TotalTimeValueString = "";
                        }
                        else
                        {
                            pg.TotalTimeValue = TimeValue / 10000000000m;
                            pg.TotalTimeValueString = ConvertToDollarGreeksString(TimeValue);
                        }
                    }

                    // Td time value, scaled by 10^10.
                    if (joPnt["TdTimeValue"] != null)
                    {
                        long TdTimeValue = (long)joPnt["TdTimeValue"];
                        if (TdTimeValue == long.MinValue)
                        {
                            pg.TdTimeValue = 0;
                            pg.TdTimeValueString = "";
                        }
                        else
                        {
                            pg.TdTimeValue = TdTimeValue / 10000000000m;
                            pg.TdTimeValueString = ConvertToDollarGreeksString(TdTimeValue);
                        }
                    }

                    // YdTimeValue feeds the YdOrg time-value properties.
                    if (joPnt["YdTimeValue"] != null)
                    {
                        long YdTimeValue = (long)joPnt["YdTimeValue"];
                        if (YdTimeValue == long.MinValue)
                        {
                            pg.YdOrgTimeValue = 0;
                            pg.YdOrgTimeValueString = "";
                        }
                        else
                        {
                            pg.YdOrgTimeValue = YdTimeValue / 10000000000m;
                            pg.YdOrgTimeValueString = ConvertToDollarGreeksString(YdTimeValue);
                        }
                    }

                    // PnL lands in TotalPnL. Raw 12000000000000 becomes 1200.
                    if (joPnt["PnL"] != null)
                    {
                        long PnL = (long)joPnt["PnL"];
                        if (PnL == long.MinValue)
                        {
                            pg.TotalPnL = 0;
                            pg.TotalPnLString = "";
                        }
                        else
                        {
                            pg.TotalPnL = PnL / 10000000000m;
                            pg.TotalPnLString = ConvertToDollarGreeksString(PnL);
                        }
                    }

                    // TdPnL goes into the TdBS-named properties, as TdTheoPnL does below.
                    if (joPnt["TdPnL"] != null)
                    {
                        long TdPnL = (long)joPnt["TdPnL"];
                        if (TdPnL == long.MinValue)
                        {
                            pg.TdBSPnL = 0;
                            pg.TdBSPnLString = "";
                        }
                        else
                        {
                            pg.TdBSPnL = TdPnL / 10000000000m;
                            pg.TdBSPnLString = ConvertToDollarGreeksString(TdPnL);
                        }
                    }

                    // YdPnL feeds the YdOrg PnL properties.
                    if (joPnt["YdPnL"] != null)
                    {
                        long YdPnL = (long)joPnt["YdPnL"];
                        if (YdPnL == long.MinValue)
                        {
                            pg.YdOrgPnL = 0;
                            pg.YdOrgPnLString = "";
                        }
                        else
                        {
                            pg.YdOrgPnL = YdPnL / 10000000000m;
                            pg.YdOrgPnLString = ConvertToDollarGreeksString(YdPnL);
                        }
                    }

                    // Theoretical PnL follows the same Total, TdBS and YdOrg mapping as PnL.
                    if (joPnt["TheoPnL"] != null)
                    {
                        long TheoPnL = (long)joPnt["TheoPnL"];
                        if (TheoPnL == long.MinValue)
                        {
                            pg.TotalTheoPnL = 0;
                            pg.TotalTheoPnLString = "";
                        }
                        else
                        {
                            pg.TotalTheoPnL = TheoPnL / 10000000000m;
                            pg.TotalTheoPnLString = ConvertToDollarGreeksString(TheoPnL);
                        }
                    }
                    // TdTheoPnL goes into the TdBS theoretical PnL properties.
                    if (joPnt["TdTheoPnL"] != null)
                    {
                        long TdTheoPnL = (long)joPnt["TdTheoPnL"];
                        if (TdTheoPnL == long.MinValue)
                        {
                            pg.TdBSTheoPnL = 0;
                            pg.TdBSTheoPnLString = "";
                        }
                        else
                        {
                            pg.TdBSTheoPnL = TdTheoPnL / 10000000000m;
                            pg.TdBSTheoPnLString = ConvertToDollarGreeksString(TdTheoPnL);
                        }
                    }
                    // YdTheoPnL feeds the YdOrg theoretical PnL properties.
                    if (joPnt["YdTheoPnL"] != null)
                    {
                        long YdTheoPnL = (long)joPnt["YdTheoPnL"];
                        if (YdTheoPnL == long.MinValue)
                        {
                            pg.YdOrgTheoPnL = 0;
                            pg.YdOrgTheoPnLString = "";
                        }
                        else
                        {
                            pg.YdOrgTheoPnL = YdTheoPnL / 10000000000m;
                            pg.YdOrgTheoPnLString = ConvertToDollarGreeksString(YdTheoPnL);
                        }
                    }

                    // FloatPnL and ClosePnL take their text from the scaled decimal with the N0
                    // format rather than ConvertToDollarGreeksString. That means the current
                    // culture, group separators and no decimals. Example: raw 12347000000000 gives
                    // 1234.7, shown as '1,235' under an en-US culture.
                    if (joPnt["FloatPnL"] != null)
                    {
                        long FloatPnL = (long)joPnt["FloatPnL"];
                        if (FloatPnL == long.MinValue)
                        {
                            pg.TotalFloatPnL = 0;
                            pg.TotalFloatPnLString = "";
                        }
                        else
                        {
                            pg.TotalFloatPnL = FloatPnL / 10000000000m;
                            pg.TotalFloatPnLString = pg.TotalFloatPnL.ToString("N0");
                        }
                    }

                    // ClosePnL uses the same N0 text as FloatPnL. A long.MinValue gives 0 and an
                    // empty string.
                    if (joPnt["ClosePnL"] != null)
                    {
                        long ClosePnL = (long)joPnt["ClosePnL"];
                        if (ClosePnL == long.MinValue)
                        {
                            pg.TotalClosePnL = 0;
                            pg.TotalClosePnLString = "";
                        }
                        else
                        {
                            pg.TotalClosePnL = ClosePnL / 10000000000m;
                            pg.TotalClosePnLString = pg.TotalClosePnL.ToString("N0");
                        }
                    }

                    // Counts are read as plain ints with no scaling and no long.MinValue check, so
                    // whatever number arrives is stored as it is. Absent properties keep the
                    // default.
                    if (joPnt["CallOI"] != null)
                    {
                        pg.D_CallOI = (int)joPnt["CallOI"];
                    }
                    // Td call open interest, copied as an int.
                    if (joPnt["TdCallOI"] != null)
                    {
                        pg.D_TdCallOI = (int)joPnt["TdCallOI"];
                    }
                    // YdCallOI feeds the YdOrg call property.
                    if (joPnt["YdCallOI"] != null)
                    {
                        pg.D_YdOrgCallOI = (int)joPnt["YdCallOI"];
                    }

                    // Put open interest and its Td and Yd forms mirror the call fields.
                    if (joPnt["PutOI"] != null)
                    {
                        pg.D_PutOI = (int)joPnt["PutOI"];
                    }
                    // Td put open interest, copied as an int.
                    if (joPnt["TdPutOI"] != null)
                    {
                        pg.D_TdPutOI = (int)joPnt["TdPutOI"];
                    }
                    // YdPutOI feeds the YdOrg put property.
                    if (joPnt["YdPutOI"] != null)
                    {
                        pg.D_YdOrgPutOI = (int)joPnt["YdPutOI"];
                    }

                    // Long and short open interest are read without Td or Yd forms of the same
                    // name.
                    if (joPnt["LongOI"] != null)
                    {
                        pg.D_LongOI = (int)joPnt["LongOI"];
                    }

                    // Short open interest, copied as an int.
                    if (joPnt["ShortOI"] != null)
                    {
                        pg.D_ShortOI = (int)joPnt["ShortOI"];
                    }

                    // Unlike the Yd-prefixed open-interest names above, these JSON names already
                    // carry YdOrg and match their properties.
                    if (joPnt["YdOrgLongOI"] != null)
                    {
                        pg.D_YdOrgLongOI = (int)joPnt["YdOrgLongOI"];
                    }

                    // YdOrgShortOI is copied directly.
                    if (joPnt["YdOrgShortOI"] != null)
                    {
                        pg.D_YdOrgShortOI = (int)joPnt["YdOrgShortOI"];
                    }

                    // Call and put position counts, copied as ints.
                    if (joPnt["CallPos"] != null)
                    {
                        pg.D_CallPos = (int)joPnt["CallPos"];
                    }

                    // Put position count.
                    if (joPnt["PutPos"] != null)
                    {
                        pg.D_PutPos = (int)joPnt["PutPos"];
                    }
                    // Today's opened and closed quantities, copied as ints without scaling.
                    if (joPnt["TdOpenQty"] != null)
                    {
                        pg.D_TdOpenQty = (int)joPnt["TdOpenQty"];
                    }

                    // Today's closed quantity.
                    if (joPnt["TdCloseQty"] != null)
                    {
                        pg.D_TdCloseQty = (int)joPnt["TdCloseQty"];
                    }
                    // Buy, sell and BS fill counts are three separate fields. None is derived from
                    // the others here.
                    if (joPnt["BuyFill"] != null)
                    {
                        pg.D_BuyFill = (int)joPnt["BuyFill"];
                    }

                    // Sell fill count.
                    if (joPnt["SellFill"] != null)
                    {
                        pg.D_SellFill = (int)joPnt["SellFill"];
                    }

                    // BS fill count, read as sent rather than summed from buy and sell.
                    if (joPnt["BSFill"] != null)
                    {
                        pg.D_BSFill = (int)joPnt["BSFill"];
                    }

                    // Order, deal and delete counts come in three sets: overall, Opt-suffixed and
                    // Underly-suffixed. Each is copied to the matching property, and none is
                    // summed from the others.
                    if (joPnt["OrderNumbers"] != null)
                    {
                        pg.OrderNumbers = (int)joPnt["OrderNumbers"];
                    }

                    // Overall deal count.
                    if (joPnt["DealNumbers"] != null)
                    {
                        pg.DealNumbers = (int)joPnt["DealNumbers"];
                    }

                    // Overall delete count.
                    if (joPnt["DeleteNumbers"] != null)
                    {
                        pg.DeleteNumbers = (int)joPnt["DeleteNumbers"];
                    }

                    // The Opt-suffixed set of counts starts here.
                    if (joPnt["OrderNumbersOpt"] != null)
                    {
                        pg.OrderNumbersOpt = (int)joPnt["OrderNumbersOpt"];
                    }

                    // Opt deal count.
                    if (joPnt["DealNumbersOpt"] != null)
                    {
                        pg.DealNumbersOpt = (int)joPnt["DealNumbersOpt"];
                    }

                    // Opt delete count.
                    if (joPnt["DeleteNumbersOpt"] != null)
                    {
                        pg.DeleteNumbersOpt = (int)joPnt["DeleteNumbersOpt"];
                    }

                    // The Underly-suffixed set of counts starts here.
                    if (joPnt["OrderNumbersUnderly"] != null)
                    {
                        pg.OrderNumbersUnderly = (int)joPnt["OrderNumbersUnderly"];
                    }

                    // Underly deal count.
                    if (joPnt["DealNumbersUnderly"] != null)
                    {
                        pg.DealNumbersUnderly = (int)joPnt["DealNumbersUnderly"];
                    }

                    // Underly delete count, the last count read from each record.
                    if (joPnt["DeleteNumbersUnderly"] != null)
                    {
                        pg.DeleteNumbersUnderly = (int)joPnt["DeleteNumbersUnderly"];
                    }

                    // PosFillRatio handles the missing-value marker differently: the decimal
                    // becomes decimal.MinValue rather than 0, so a stored 0 here is a real ratio
                    // and not a missing one.
                    if (joPnt["PosFillRatio"] != null)
                    {
                        long v = (long)joPnt["PosFillRatio"];
                        if (v == long.MinValue)
                        {
                            pg.PosFillRatio = decimal.MinValue;
                            pg.PosFillRatioString = "";
                        }
                        else
                        {
                            pg.PosFillRatio = v / 10000000000m;
                            // N0 drops the fraction, so a ratio of 0.75 (raw 7500000000) shows as
                            // '1' and 0.4 shows as '0'.
                            pg.PosFillRatioString = pg.PosFillRatio.ToString("N0");
                        }
                    }
                }

                // Publishing starts only after every segment has parsed. There is one event per
                // underlying group, in the dictionary's enumeration order.
                foreach (string k in dicUndlyPosGreeks.Keys)
                {
                    UnderlyingSumPosGreeks undlyGreek = dicUndlyPosGreeks[k];
                    // Both parts default to empty, so a key without a colon publishes with an
                    // empty broker ID.
                    string brokerId = "";
                    string undly = "";
                    // A key of the form broker:underlying is split at the colon, so 'B1:ABC' gives
                    // broker 'B1' and underlying 'ABC'. With more than one colon, text after the
                    // second colon is dropped, so 'B1:ABC:X' still yields 'ABC'.
                    if (k.Contains(":"))
                    {
                        string[] kArr = k.Split(':');
                        brokerId = kArr[0];
                        undly = kArr[1];
                    }
                    else
                    {
                        undly = k;
                    }
                    // Subscribers receive the broker, the underlying and the filled group as one
                    // tuple. The tuple holds a reference to the same group object built above.
                    var sumList = Tuple.Create<string, string, UnderlyingSumPosGreeks>(brokerId, undly, undlyGreek);
                    eventPlatformDictionary[EventPlatformChannelEnum.OrderPad_InstrumentCalorPosSum].Publish(sumList);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a caller can't tell a failed batch from an
                // empty one.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 根据账号获取key
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public string GetAccountKey(TradingAccount account)
        {
            // The key is whatever TradingAccount.ToString returns. A null account throws here.
            return account.ToString();
        }


        /// <summary>
        /// Drops cached positions for one account from either the aggregated store or the original
        /// store, chosen by command.PositionType. A PositionType matching neither removes nothing.
        /// With no symbols it clears the account entry and every sub-account entry found by
        /// ContainsAccountPart. With symbols it removes only those instrument entries from the
        /// account's own map.
        /// </summary>
        private void RemovePositions(RemoveAccountPositionsCommand command)
        {
            // acctKey names the account's entry in whichever store is targeted. The instrument
            // keys inside that entry are built separately from Position.KeyFormat.
            string acctKey = command.ToAccountKey();
            // The whole edit runs under the writer lock, so code that takes the lock to read these
            // stores never sees an account half-cleared.
            _PositionLock.AcquireWriterLock(-1);
            try
            {
                if (command.PositionType == (int)PositionType.AggrPos)
                {
                    // A null or empty Symbols list means the whole account, including its
                    // sub-accounts.
                    if (command.Symbols == null || command.Symbols.Count == 0)
                    {
                        if (_grpacctpositions.ContainsKey(acctKey))
                            _grpacctpositions.TryRemove(acctKey, out var _);
                        // Sub-account keys are found by matching "Broker-Account" as a whole part
                        // of the key, not bordered by letters or digits. For example, broker "B"
                        // and account "12" does not match a key containing "B-123".
                        string partAcctKey = string.Format("{0}-{1}", command.BrokerID, command.AccountID);
                        // Matching keys are gathered first and removed in a second pass, so the
                        // store is not changed while it is being enumerated. The account key
                        // itself may match again here, and TryRemove of an already-absent key
                        // simply returns false.
                        var existSubAcctKeyLst = new List<string>();
                        foreach (var kv in _grpacctpositions)
                        {
                            if (ContainsAccountPart(kv.Key, partAcctKey))
                            {
                                existSubAcctKeyLst.Add(kv.Key);
                            }
                        }

                        foreach (var k in existSubAcctKeyLst)
                        {
                            _grpacctpositions.TryRemove(k, out var _);
                        }

                    }
                    else
                    {
                        // The symbol path touches only the account's own entry; sub-account
                        // entries keep their positions. If the account has no entry, nothing
                        // happens.
                        if (_grpacctpositions.ContainsKey(acctKey))
                        {
                            foreach (var v in command.Symbols)
                            {
                                // Instrument keys are built from exchange, symbol, broker and
                                // account in Position.KeyFormat's order, so they must match how
                                // the entries were keyed when stored. Symbols with no entry are
                                // skipped.
                                string instrKey = string.Format(Position.KeyFormat, command.Exchange, v, command.BrokerID, command.AccountID);
                                if (_grpacctpositions[acctKey].ContainsKey(instrKey))
                                {
                                    _grpacctpositions[acctKey].Remove(instrKey);
                                }
                            }
                        }
                    }
                }
                else if (command.PositionType == (int)PositionType.OrgPos)
                {
                    // The original store gets the same two cases: the whole account with its
                    // sub-accounts, or listed symbols only.
                    if (command.Symbols == null || command.Symbols.Count == 0)
                    {
                        if (_positions.ContainsKey(acctKey))
                            _positions.TryRemove(acctKey, out var _);
                        // The count logged is taken after the account entry is gone but before the
                        // sub-account sweep, so it can be higher than the final count.
                        _logManager.Info($"RemovePositions remove:{_positions.Count}, [{acctKey}] ");
                        // Same sweep as for the aggregated store: every key that contains
                        // "Broker-Account" as a whole part is dropped.
                        string partAcctKey = string.Format("{0}-{1}", command.BrokerID, command.AccountID);
                        // Two-pass removal again: collect the matching keys, then remove them.
                        var existSubAcctKeyLst = new List<string>();

                        foreach (var kv in _positions)
                        {
                            if (ContainsAccountPart(kv.Key, partAcctKey))
                            {
                                existSubAcctKeyLst.Add(kv.Key);
                            }
                        }

                        foreach (var k in existSubAcctKeyLst)
                        {
                            _positions.TryRemove(k, out var _);
                        }
                    }
                    else
                    {
                        // As in the aggregated store, only the account's own map is edited, and
                        // missing symbols are ignored.
                        if (_positions.ContainsKey(acctKey))
                        {
                            foreach (var v in command.Symbols)
                            {
                                string instrKey = string.Format(Position.KeyFormat, command.Exchange, v, command.BrokerID, command.AccountID);
                                if (_positions[acctKey].ContainsKey(instrKey))
                                {
                                    _positions[acctKey].Remove(instrKey);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception from either branch is logged, and control then falls through to
                // release the writer lock.
                _logManager.Error(this, ex);
            }

            // Every path through the try block, normal or caught, ends here, so the writer lock
            // acquired above is given up once per call.
            _PositionLock.ReleaseWriterLock();
        }

        /// <summary>
        /// Returns whether part occurs in key with neither a letter nor a digit directly before or
        /// after it. String edges count as boundaries, and hyphens, colons, underscores and other
        /// punctuation all count as separators.
        /// </summary>
        private static bool ContainsAccountPart(string key, string part)
        {
            // Ordinal search compares raw characters, so casing and culture rules play no part in
            // a match.
            int i = key.IndexOf(part, StringComparison.Ordinal);
            while (i >= 0)
            {
                int end = i + part.Length;
                // Example: key 'X-B-123' with part 'B-12' is found at index 2. The preceding '-'
                // passes the start test, but the following '3' fails the end test.
                bool startOk = i == 0 || !char.IsLetterOrDigit(key[i - 1]);
                bool endOk = end == key.Length || !char.IsLetterOrDigit(key[end]);
                if (startOk && endOk)
                    return true;
                // A rejected hit resumes the search one character later, not after the hit, so
                // overlapping occurrences are still tried. Example: key 'X-B-123|B-12' with part
                // 'B-12' rejects index 2 and then accepts index 8, which ends at the end of the
                // string.
                i = key.IndexOf(part, i + 1, StringComparison.Ordinal);
            }
            // No occurrence had a boundary on both sides, including the case where part never
            // appears at all.
            return false;
        }

    }
}
