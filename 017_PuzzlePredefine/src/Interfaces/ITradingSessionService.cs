/*
 * Returns a WeekTradingSession for a symbol given either as a string or as a SymbolInfoBase; two
 * overloads also take a DateTime.
 */
using Puzzle.Predefine.Domains;
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface ITradingSessionService
    {
        WeekTradingSession GetTradingSession(string symbol);
        WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase);
        WeekTradingSession GetTradingSession(string symbol, DateTime dateTime);
        WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase, DateTime dateTime);
    }
}
