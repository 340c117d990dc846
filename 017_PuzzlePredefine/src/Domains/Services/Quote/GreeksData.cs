/*
 * Holds one symbol's quote and risk figures as a flat, mutable set of auto-properties, most of
 * them long, many with a string partner of the same stem. The only constructor takes the symbol
 * and seeds the rest before any caller sees the object: most long fields become long.MinValue and
 * most string fields become "-", so a freshly built object can be told apart from one a caller has
 * filled. Nothing in the class computes, validates or links fields. Every value arrives through
 * the public setters, and whoever sets a number and its string partner must keep the two
 * consistent. A handful of fields skip the seeding and keep their type defaults.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
	/// <summary>
	/// Because the class declares a constructor with a parameter, the compiler adds no
	/// parameterless one: new GreeksData() doesn't compile, and anything that builds instances must
	/// supply a symbol. Equals and GetHashCode aren't overridden, so two instances holding the same
	/// Symbol and values still compare unequal under Equals and ==.
	/// </summary>
	public class GreeksData
	{
		/// <summary>
		/// The constructor sets this to false, which is also the bool default, and no member in
		/// this class reads it. Any effect it has comes from callers.
		/// </summary>
		public bool Clear { get; set; }

		/// <summary>
		/// These four ints are not seeded by the constructor, and neither are TradingDay and
		/// TradingHours below. They start at 0, not long.MinValue, so a sentinel check never
		/// matches them and an unset date simply reads as 0.
		/// </summary>
		public int TradingDate { get; set; }

		public int OpenDate { get; set; }

		public int CalendarDays { get; set; }

		public int EndDate { get; set; }

		/// <summary>
		/// Ask and Bid are seeded to long.MinValue, but their text forms AskString and BidString
		/// are left null rather than "-".
		/// </summary>
		public long Ask { get; set; }

		public long Bid { get; set; }

		/// <summary>
		/// MidPrice is not seeded and starts at 0, unlike Ask and Bid beside it. On a new object,
		/// MidPrice == long.MinValue is false, so 0 is its only initial marker.
		/// </summary>
		public long MidPrice { get; set; }

		/// <summary>
		/// The long fields can hold whole numbers only, so a fractional figure can be stored only
		/// as some scaled integer. This class fixes no scale, and reading a value correctly depends
		/// on the convention of whoever wrote it.
		/// </summary>
		public long MIV { get; set; }

		public long BIV { get; set; }

		public long BIV2 { get; set; }

		public long BIV3 { get; set; }

		public long BIV4 { get; set; }

		public long BIV5 { get; set; }

		public long Delta { get; set; }

		public long ExtVal { get; set; }

		public long TV { get; set; }

		/// <summary>
		/// BTV and STV are not seeded and start at 0, while TV, ATV, YTV and YATV around them start
		/// at long.MinValue.
		/// </summary>
		public long BTV { get; set; }

		public long STV { get; set; }

		public long ATV { get; set; }

		public long YTV { get; set; }

		public long YATV { get; set; }

		public long TDate { get; set; }

		public long TDate2 { get; set; }

		public long Gamma { get; set; }

		/// <summary>
		/// GreeksType, like UnderlyingAsset below, is a string the constructor doesn't set, so it
		/// starts null. On a new object, a call such as GreeksType.Length throws
		/// NullReferenceException.
		/// </summary>
		public string GreeksType { get; set; }

		public long HV_W13 { get; set; }

		public long HV_W26 { get; set; }

		public long HV_W4 { get; set; }

		public long HV_W52 { get; set; }

		public long HV_W8 { get; set; }

		public long ImpVol { get; set; }

		public long YCloseImpVol { get; set; }

		public long IntVal { get; set; }

		public long Last { get; set; }

		public long Margin { get; set; }

		public long OI { get; set; }

		public long PreciseTime { get; set; }

		public long PreImpVol { get; set; }

		public long PreOI { get; set; }

		public long Rho { get; set; }

		public long SIV { get; set; }

		public long SIV2 { get; set; }

		public long SIV3 { get; set; }

		public long SIV4 { get; set; }

		public long SIV5 { get; set; }

		public long FCIV25 { get; set; }

		public long YFCIV25 { get; set; }

		public long FPIV25 { get; set; }

		public long YFPIV25 { get; set; }

		/// <summary>
		/// Symbol is the only field filled from outside at construction. Its setter is public, so
		/// the symbol an instance was built with can be replaced later without any check.
		/// </summary>
		public string Symbol { get; set; }

		public long TheoVal { get; set; }

		public long Theta { get; set; }

		public int TradingDay { get; set; }

		public int TradingHours { get; set; }

		public string UnderlyingAsset { get; set; }

		public long UndOI { get; set; }

		public long UndVol { get; set; }

		public long Vega { get; set; }

		public long VIX { get; set; }

		public long Vol { get; set; }

		public long CPIV { get; set; }

		public long PutD { get; set; }

		public long YPutD { get; set; }

		public long CallD { get; set; }

		public long YCallD { get; set; }

		public long Volatility { get; set; }

		public long PreVolatility { get; set; }

		public long CIV25D { get; set; }

		public long YCIV25D { get; set; }

		public long PIV25D { get; set; }

		public long YPIV25D { get; set; }

		public long CIV10D { get; set; }

		public long YCIV10D { get; set; }

		public long PIV10D { get; set; }

		public long YPIV10D { get; set; }

		public long Straddle { get; set; }

		public long YStraddle { get; set; }

		public long PSkew { get; set; }

		public long CSkew { get; set; }

		public long YPSkew { get; set; }

		public long YCSkew { get; set; }

		public long StraddleStrike { get; set; }

		public long StraddleWeight { get; set; }

		/// <summary>
		/// The four D25 longs and their strings further down are not seeded. The longs start at 0
		/// and the strings at null, not "-".
		/// </summary>
		public long D25CStraddle { get; set; }

		public long D25PStraddle { get; set; }

		public long D25CTV { get; set; }

		public long D25PTV { get; set; }

		public long TDTime { get; set; }

		public long CDTime { get; set; }

		public long DTime { get; set; }

		/// <summary>
		/// The 26 E0_ longs and the 26 C0_ longs below mirror each other name for name, and the
		/// constructor seeds both sets identically. A field added to one set needs its own seed
		/// line in the constructor, or it starts at 0 instead of long.MinValue.
		/// </summary>
		public long E0_ImpVol { get; set; }

		public long E0_PreImpVol { get; set; }

		public long E0_Delta { get; set; }

		public long E0_Gamma { get; set; }

		public long E0_Vega { get; set; }

		public long E0_Theta { get; set; }

		public long E0_Rho { get; set; }

		public long E0_Charm { get; set; }

		public long E0_Vanna { get; set; }

		public long E0_Vomma { get; set; }

		public long E0_Speed { get; set; }

		public long E0_Zomma { get; set; }

		public long E0_PutD { get; set; }

		public long E0_CallD { get; set; }

		public long E0_Volatility { get; set; }

		public long E0_CIV25D { get; set; }

		public long E0_PIV25D { get; set; }

		public long E0_CIV10D { get; set; }

		public long E0_PIV10D { get; set; }

		public long E0_PSkew { get; set; }

		public long E0_CSkew { get; set; }

		public long E0_RCTR { get; set; }

		public long E0_RPTR { get; set; }

		public long E0_FIV { get; set; }

		public long E0_FCIV25 { get; set; }

		public long E0_FPIV25 { get; set; }

		public long C0_ImpVol { get; set; }

		public long C0_PreImpVol { get; set; }

		public long C0_Delta { get; set; }

		public long C0_Gamma { get; set; }

		public long C0_Vega { get; set; }

		public long C0_Theta { get; set; }

		public long C0_Rho { get; set; }

		public long C0_Charm { get; set; }

		public long C0_Vanna { get; set; }

		public long C0_Vomma { get; set; }

		public long C0_Speed { get; set; }

		public long C0_Zomma { get; set; }

		public long C0_PutD { get; set; }

		public long C0_CallD { get; set; }

		public long C0_Volatility { get; set; }

		public long C0_CIV25D { get; set; }

		public long C0_PIV25D { get; set; }

		public long C0_CIV10D { get; set; }

		public long C0_PIV10D { get; set; }

		public long C0_PSkew { get; set; }

		public long C0_CSkew { get; set; }

		public long C0_RCTR { get; set; }

		public long C0_RPTR { get; set; }

		public long C0_FIV { get; set; }

		public long C0_FCIV25 { get; set; }

		public long C0_FPIV25 { get; set; }

		public long CallOI { get; set; }

		public long YCallOI { get; set; }

		public long CallVol { get; set; }

		public long YCallVol { get; set; }

		public long PutOI { get; set; }

		public long YPutOI { get; set; }

		public long PutVol { get; set; }

		public long YPutVol { get; set; }

		/// <summary>
		/// Count fields such as KUpCnt are seeded to long.MinValue too, not 0. Incrementing a fresh
		/// one with ++ gives long.MinValue + 1 (-9223372036854775807) rather than 1, so a caller
		/// that counts must assign 0 first.
		/// </summary>
		public long KUpCnt { get; set; }

		public long KUpVol { get; set; }

		public long KDnCnt { get; set; }

		public long KDnVol { get; set; }

		public long CKUpCnt { get; set; }

		public long CKUpVol { get; set; }

		public long CKDnCnt { get; set; }

		public long CKDnVol { get; set; }

		public long PKUpCnt { get; set; }

		public long PKUpVol { get; set; }

		public long PKDnCnt { get; set; }

		public long PKDnVol { get; set; }

		public long VIX1 { get; set; }

		public long VIX2 { get; set; }

		public long LR { get; set; }

		public long RealLR { get; set; }

		public long OPR { get; set; }

		public long ROI { get; set; }

		public long BER { get; set; }

		public long Charm { get; set; }

		public long Vanna { get; set; }

		public long Vomma { get; set; }

		public long Speed { get; set; }

		/// <summary>
		/// DSpeed is the only decimal beside the long Speed and is not seeded, so it starts at 0m.
		/// Its text form DSpeedString also stays null, while SpeedString gets "-".
		/// </summary>
		public decimal DSpeed { get; set; }

		public long Zomma { get; set; }

		public long CTR { get; set; }

		public long YCTR { get; set; }

		public long PTR { get; set; }

		public long YPTR { get; set; }

		public long RCTR { get; set; }

		public long YRCTR { get; set; }

		public long RPTR { get; set; }

		public long YRPTR { get; set; }

		public long FIV { get; set; }

		public long YFIV { get; set; }

		public long ATMCIV { get; set; }

		public long ATMPIV { get; set; }

		public long StraddleChange { get; set; }

		public long ATVChanged { get; set; }

		/// <summary>
		/// AskString, BidString and MidPriceString are left null by the constructor, whose "-"
		/// seeding begins with LRString. Code that formats or compares these three must handle
		/// null.
		/// </summary>
		public string AskString { get; set; }

		public string BidString { get; set; }

		public string MidPriceString { get; set; }

		public string LRString { get; set; }

		public string RealLRString { get; set; }

		public string OPRString { get; set; }

		public string ROIString { get; set; }

		public string BERString { get; set; }

		public string DeltaString { get; set; }

		public string GammaString { get; set; }

		public string ThetaString { get; set; }

		public string VegaString { get; set; }

		public string HV_W13String { get; set; }

		public string HV_W26String { get; set; }

		public string HV_W4String { get; set; }

		public string HV_W52String { get; set; }

		public string HV_W8String { get; set; }

		public string ImpVolString { get; set; }

		public string YCloseImpVolString { get; set; }

		public string PreImpVolString { get; set; }

		public string RhoString { get; set; }

		public string MIVString { get; set; }

		public string ATMCIVString { get; set; }

		public string ATMPIVString { get; set; }

		public string BIVString { get; set; }

		public string BIV2String { get; set; }

		public string BIV3String { get; set; }

		public string BIV4String { get; set; }

		public string BIV5String { get; set; }

		public string SIVString { get; set; }

		public string SIV2String { get; set; }

		public string SIV3String { get; set; }

		public string SIV4String { get; set; }

		public string SIV5String { get; set; }

		public string CPIVString { get; set; }

		public string MarginString { get; set; }

		/// <summary>
		/// ImpVolChangeString and its percent partner have no long field of the same stem. They
		/// carry only what callers put through their setters and start as "-".
		/// </summary>
		public string ImpVolChangeString { get; set; }

		public string ImpVolChangePercentString { get; set; }

		/// <summary>
		/// TheoryString likewise has no long field of the same stem here; it is seeded to "-" like
		/// the others.
		/// </summary>
		public string TheoryString { get; set; }

		public string ExtValString { get; set; }

		public string TVString { get; set; }

		/// <summary>
		/// BTVString and STVString are not seeded and start null, matching their unseeded longs.
		/// </summary>
		public string BTVString { get; set; }

		public string STVString { get; set; }

		public string ATVString { get; set; }

		public string ATVDollarString { get; set; }

		public string YTVString { get; set; }

		public string YATVString { get; set; }

		public string YATVDollarString { get; set; }

		public string IntValString { get; set; }

		public string CallDString { get; set; }

		public string YCallDString { get; set; }

		public string PutDString { get; set; }

		public string YPutDString { get; set; }

		public string VolatilityString { get; set; }

		public string PreVolatilityString { get; set; }

		public string VolatilityChangeString { get; set; }

		public string VolatilityChangePercentString { get; set; }

		public string CIV25DString { get; set; }

		public string YCIV25DString { get; set; }

		public string PIV25DString { get; set; }

		public string YPIV25DString { get; set; }

		public string CIV10DString { get; set; }

		public string YCIV10DString { get; set; }

		public string PIV10DString { get; set; }

		public string YPIV10DString { get; set; }

		public string StraddleString { get; set; }

		public string StraddleDollarString { get; set; }

		public string YStraddleString { get; set; }

		public string YStraddleDollarString { get; set; }

		public string PSkewString { get; set; }

		public string YPSkewString { get; set; }

		public string CSkewString { get; set; }

		public string YCSkewString { get; set; }

		public string StraddleStrikeString { get; set; }

		public string CharmString { get; set; }

		public string VannaString { get; set; }

		public string VommaString { get; set; }

		public string SpeedString { get; set; }

		public string DSpeedString { get; set; }

		public string ZommaString { get; set; }

		public string TDTimeString { get; set; }

		public string CDTimeString { get; set; }

		public string DTimeString { get; set; }

		public string CTRString { get; set; }

		public string YCTRString { get; set; }

		public string PTRString { get; set; }

		public string YPTRString { get; set; }

		public string RCTRString { get; set; }

		public string YRCTRString { get; set; }

		public string RPTRString { get; set; }

		public string YRPTRString { get; set; }

		public string FIVString { get; set; }

		public string YFIVString { get; set; }

		public string FCIV25String { get; set; }

		public string YFCIV25String { get; set; }

		public string FPIV25String { get; set; }

		public string YFPIV25String { get; set; }

		public string StraddleChangeString { get; set; }

		public string StraddleChangePercentString { get; set; }

		public string StraddleDollarChangeString { get; set; }

		public string StraddleDollarChangePercentString { get; set; }

		public string ATVChangedString { get; set; }

		public string ATVChangedPercentString { get; set; }

		public string ATVDollarChangedString { get; set; }

		public string ATVDollarChangedPercentString { get; set; }

		public string FIVChangeString { get; set; }

		public string FIVChangePercentString { get; set; }

		public string CSkewChangeString { get; set; }

		public string CSkewChangePercentString { get; set; }

		public string PSkewChangeString { get; set; }

		public string PSkewChangePercentString { get; set; }

		public string D25CStraddleString { get; set; }

		public string D25PStraddleString { get; set; }

		public string D25CTVString { get; set; }

		public string D25PTVString { get; set; }

		/// <summary>
		/// The E0_ strings and the C0_ strings below are 26 each and line up with the long fields
		/// of the same stem. CallD is listed before PutD here, the reverse of the long
		/// declarations, which only affects reading order.
		/// </summary>
		public string E0_ImpVolString { get; set; }

		public string E0_PreImpVolString { get; set; }

		public string E0_DeltaString { get; set; }

		public string E0_GammaString { get; set; }

		public string E0_VegaString { get; set; }

		public string E0_ThetaString { get; set; }

		public string E0_RhoString { get; set; }

		public string E0_CharmString { get; set; }

		public string E0_VannaString { get; set; }

		public string E0_VommaString { get; set; }

		public string E0_SpeedString { get; set; }

		public string E0_ZommaString { get; set; }

		public string E0_CallDString { get; set; }

		public string E0_PutDString { get; set; }

		public string E0_VolatilityString { get; set; }

		public string E0_CIV25DString { get; set; }

		public string E0_PIV25DString { get; set; }

		public string E0_CIV10DString { get; set; }

		public string E0_PIV10DString { get; set; }

		public string E0_PSkewString { get; set; }

		public string E0_CSkewString { get; set; }

		public string E0_RCTRString { get; set; }

		public string E0_RPTRString { get; set; }

		public string E0_FIVString { get; set; }

		public string E0_FCIV25String { get; set; }

		public string E0_FPIV25String { get; set; }

		public string C0_ImpVolString { get; set; }

		public string C0_PreImpVolString { get; set; }

		public string C0_DeltaString { get; set; }

		public string C0_GammaString { get; set; }

		public string C0_VegaString { get; set; }

		public string C0_ThetaString { get; set; }

		public string C0_RhoString { get; set; }

		public string C0_CharmString { get; set; }

		public string C0_VannaString { get; set; }

		public string C0_VommaString { get; set; }

		public string C0_SpeedString { get; set; }

		public string C0_ZommaString { get; set; }

		public string C0_CallDString { get; set; }

		public string C0_PutDString { get; set; }

		public string C0_VolatilityString { get; set; }

		public string C0_CIV25DString { get; set; }

		public string C0_PIV25DString { get; set; }

		public string C0_CIV10DString { get; set; }

		public string C0_PIV10DString { get; set; }

		public string C0_PSkewString { get; set; }

		public string C0_CSkewString { get; set; }

		public string C0_RCTRString { get; set; }

		public string C0_RPTRString { get; set; }

		public string C0_FIVString { get; set; }

		public string C0_FCIV25String { get; set; }

		public string C0_FPIV25String { get; set; }

		/// <summary>
		/// From here each long is declared next to its string partner, and the constructor seeds
		/// each such pair to long.MinValue and "-".
		/// </summary>
		public long EvaVol { get; set; }

		public string EvaVolString { get; set; }

		public long UserVol { get; set; }

		public string UserVolString { get; set; }

		public long IV_Open { get; set; }

		public string IV_OpenString { get; set; }

		public long IV_High { get; set; }

		public string IV_HighString { get; set; }

		public long IV_Low { get; set; }

		public string IV_LowString { get; set; }

		public long CSkew_Open { get; set; }

		public string CSkew_OpenString { get; set; }

		public long CSkew_High { get; set; }

		public string CSkew_HighString { get; set; }

		public long CSkew_Low { get; set; }

		public string CSkew_LowString { get; set; }

		public long PSkew_Open { get; set; }

		public string PSkew_OpenString { get; set; }

		public long PSkew_High { get; set; }

		public string PSkew_HighString { get; set; }

		public long PSkew_Low { get; set; }

		public string PSkew_LowString { get; set; }

		/// <summary>
		/// IV_Count is an int left at 0, while IV_AVG is seeded to long.MinValue. A new object
		/// therefore reports a count of 0 beside a sentinel average.
		/// </summary>
		public int IV_Count { get; set; }

		public long IV_AVG { get; set; }

		public string IV_AVGString { get; set; }

		/// <summary>
		/// IV_SD is a decimal, yet the constructor assigns long.MinValue to it. The implicit
		/// long-to-decimal conversion is exact, giving -9223372036854775808m, so IV_SD ==
		/// long.MinValue holds on a new object.
		/// </summary>
		public decimal IV_SD { get; set; }

		/// <summary>
		/// The rank and percentile decimals are not seeded and start at 0m. That initial value
		/// can't be told apart from a computed zero.
		/// </summary>
		public decimal IV_Rank { get; set; }

		public decimal IV_Percentile { get; set; }

		public decimal CSkew_Rank { get; set; }

		public decimal CSkew_Percentile { get; set; }

		public decimal PSkew_Rank { get; set; }

		public decimal PSkew_Percentile { get; set; }

		public decimal Spread_Rank { get; set; }

		public decimal Spread_Percentile { get; set; }

		/// <summary>
		/// These ten longs and the ten strings after them are all seeded: long.MinValue for the
		/// longs and "-" for the strings.
		/// </summary>
		public long CRIV1 { get; set; }

		public long CRIV2 { get; set; }

		public long CIIV1 { get; set; }

		public long CIIV2 { get; set; }

		public long CIIV3 { get; set; }

		public long PRIV1 { get; set; }

		public long PRIV2 { get; set; }

		public long PIIV1 { get; set; }

		public long PIIV2 { get; set; }

		public long PIIV3 { get; set; }

		public string CRIV1String { get; set; }

		public string CRIV2String { get; set; }

		public string CIIV1String { get; set; }

		public string CIIV2String { get; set; }

		public string CIIV3String { get; set; }

		public string PRIV1String { get; set; }

		public string PRIV2String { get; set; }

		public string PIIV1String { get; set; }

		public string PIIV2String { get; set; }

		public string PIIV3String { get; set; }

		/// <summary>
		/// Seeds the instance in three runs: Clear and Symbol, then the long sentinels, then "-"
		/// for the strings. No assignment reads another property, so reordering the lines changes
		/// nothing. The symbol is stored unchecked, so null or empty is kept as given. A sentinel
		/// left in place breaks arithmetic: Math.Abs(long.MinValue) throws OverflowException, and
		/// in an unchecked context long.MinValue - 1 wraps to long.MaxValue, while -long.MinValue
		/// stays long.MinValue.
		/// </summary>
		public GreeksData(string symbol)
		{
			// The explicit false is redundant with the bool default but makes the starting state
			// plain alongside the other seeds.
			Clear = false;
			// Stored as passed, with no trimming, case change or null check.
			Symbol = symbol;
			// long.MinValue (-9223372036854775808) is used instead of 0 so a genuine zero reading
			// stays distinct from a field nobody has set. A comparison such as Ask !=
			// long.MinValue tells the two apart.
			Ask = long.MinValue;
			Bid = long.MinValue;
			MIV = long.MinValue;
			BIV = long.MinValue;
			BIV2 = long.MinValue;
			BIV3 = long.MinValue;
			BIV4 = long.MinValue;
			BIV5 = long.MinValue;
			Delta = long.MinValue;
			ExtVal = long.MinValue;
			TV = long.MinValue;
			ATV = long.MinValue;
			YTV = long.MinValue;
			YATV = long.MinValue;
			// TDate and TDate2 are longs and get the sentinel, unlike the int date fields, which
			// stay at 0.
			TDate = long.MinValue;
			TDate2 = long.MinValue;
			Gamma = long.MinValue;
			HV_W13 = long.MinValue;
			HV_W26 = long.MinValue;
			HV_W4 = long.MinValue;
			HV_W52 = long.MinValue;
			HV_W8 = long.MinValue;
			ImpVol = long.MinValue;
			YCloseImpVol = long.MinValue;
			IntVal = long.MinValue;
			Last = long.MinValue;
			Margin = long.MinValue;
			OI = long.MinValue;
			PreciseTime = long.MinValue;
			PreImpVol = long.MinValue;
			PreOI = long.MinValue;
			Rho = long.MinValue;
			SIV = long.MinValue;
			SIV2 = long.MinValue;
			SIV3 = long.MinValue;
			SIV4 = long.MinValue;
			SIV5 = long.MinValue;
			FCIV25 = long.MinValue;
			YFCIV25 = long.MinValue;
			FPIV25 = long.MinValue;
			YFPIV25 = long.MinValue;
			TheoVal = long.MinValue;
			Theta = long.MinValue;
			UndOI = long.MinValue;
			UndVol = long.MinValue;
			Vega = long.MinValue;
			VIX = long.MinValue;
			Vol = long.MinValue;
			CPIV = long.MinValue;
			PutD = long.MinValue;
			YPutD = long.MinValue;
			CallD = long.MinValue;
			YCallD = long.MinValue;
			Volatility = long.MinValue;
			PreVolatility = long.MinValue;
			CIV25D = long.MinValue;
			YCIV25D = long.MinValue;
			PIV25D = long.MinValue;
			YPIV25D = long.MinValue;
			CIV10D = long.MinValue;
			YCIV10D = long.MinValue;
			PIV10D = long.MinValue;
			YPIV10D = long.MinValue;
			Straddle = long.MinValue;
			YStraddle = long.MinValue;
			PSkew = long.MinValue;
			CSkew = long.MinValue;
			YPSkew = long.MinValue;
			YCSkew = long.MinValue;
			StraddleStrike = long.MinValue;
			StraddleWeight = long.MinValue;
			TDTime = long.MinValue;
			CDTime = long.MinValue;
			DTime = long.MinValue;
			E0_ImpVol = long.MinValue;
			E0_PreImpVol = long.MinValue;
			E0_Delta = long.MinValue;
			E0_Gamma = long.MinValue;
			E0_Vega = long.MinValue;
			E0_Theta = long.MinValue;
			E0_Rho = long.MinValue;
			E0_Charm = long.MinValue;
			E0_Vanna = long.MinValue;
			E0_Vomma = long.MinValue;
			E0_Speed = long.MinValue;
			E0_Zomma = long.MinValue;
			E0_PutD = long.MinValue;
			E0_CallD = long.MinValue;
			E0_Volatility = long.MinValue;
			E0_CIV25D = long.MinValue;
			E0_PIV25D = long.MinValue;
			E0_CIV10D = long.MinValue;
			E0_PIV10D = long.MinValue;
			E0_PSkew = long.MinValue;
			E0_CSkew = long.MinValue;
			E0_RCTR = long.MinValue;
			E0_RPTR = long.MinValue;
			E0_FIV = long.MinValue;
			E0_FCIV25 = long.MinValue;
			E0_FPIV25 = long.MinValue;
			C0_ImpVol = long.MinValue;
			C0_PreImpVol = long.MinValue;
			C0_Delta = long.MinValue;
			C0_Gamma = long.MinValue;
			C0_Vega = long.MinValue;
			C0_Theta = long.MinValue;
			C0_Rho = long.MinValue;
			C0_Charm = long.MinValue;
			C0_Vanna = long.MinValue;
			C0_Vomma = long.MinValue;
			C0_Speed = long.MinValue;
			C0_Zomma = long.MinValue;
			C0_PutD = long.MinValue;
			C0_CallD = long.MinValue;
			C0_Volatility = long.MinValue;
			C0_CIV25D = long.MinValue;
			C0_PIV25D = long.MinValue;
			C0_CIV10D = long.MinValue;
			C0_PIV10D = long.MinValue;
			C0_PSkew = long.MinValue;
			C0_CSkew = long.MinValue;
			C0_RCTR = long.MinValue;
			C0_RPTR = long.MinValue;
			C0_FIV = long.MinValue;
			C0_FCIV25 = long.MinValue;
			C0_FPIV25 = long.MinValue;
			CallOI = long.MinValue;
			YCallOI = long.MinValue;
			CallVol = long.MinValue;
			YCallVol = long.MinValue;
			PutOI = long.MinValue;
			YPutOI = long.MinValue;
			PutVol = long.MinValue;
			YPutVol = long.MinValue;
			KUpCnt = long.MinValue;
			KUpVol = long.MinValue;
			KDnCnt = long.MinValue;
			KDnVol = long.MinValue;
			CKUpCnt = long.MinValue;
			CKUpVol = long.MinValue;
			CKDnCnt = long.MinValue;
			CKDnVol = long.MinValue;
			PKUpCnt = long.MinValue;
			PKUpVol = long.MinValue;
			PKDnCnt = long.MinValue;
			PKDnVol = long.MinValue;
			VIX1 = long.MinValue;
			VIX2 = long.MinValue;
			LR = long.MinValue;
			RealLR = long.MinValue;
			OPR = long.MinValue;
			ROI = long.MinValue;
			BER = long.MinValue;
			Charm = long.MinValue;
			Vanna = long.MinValue;
			Vomma = long.MinValue;
			Speed = long.MinValue;
			Zomma = long.MinValue;
			CTR = long.MinValue;
			YCTR = long.MinValue;
			PTR = long.MinValue;
			YPTR = long.MinValue;
			RCTR = long.MinValue;
			YRCTR = long.MinValue;
			RPTR = long.MinValue;
			YRPTR = long.MinValue;
			FIV = long.MinValue;
			YFIV = long.MinValue;
			ATMCIV = long.MinValue;
			ATMPIV = long.MinValue;
			StraddleChange = long.MinValue;
			ATVChanged = long.MinValue;
			EvaVol = long.MinValue;
			UserVol = long.MinValue;
			IV_Open = long.MinValue;
			IV_High = long.MinValue;
			IV_Low = long.MinValue;
			CSkew_Open = long.MinValue;
			CSkew_High = long.MinValue;
			CSkew_Low = long.MinValue;
			PSkew_Open = long.MinValue;
			PSkew_High = long.MinValue;
			PSkew_Low = long.MinValue;
			IV_AVG = long.MinValue;
			// This assigns a long to the decimal IV_SD through the implicit conversion, so the
			// stored value is exactly the long sentinel.
			IV_SD = long.MinValue;
			CRIV1 = long.MinValue;
			CRIV2 = long.MinValue;
			CIIV1 = long.MinValue;
			CIIV2 = long.MinValue;
			CIIV3 = long.MinValue;
			PRIV1 = long.MinValue;
			PRIV2 = long.MinValue;
			PIIV1 = long.MinValue;
			PIIV2 = long.MinValue;
			PIIV3 = long.MinValue;
			// String seeding starts here. "-" is a one-character string, neither null nor empty,
			// so string.IsNullOrEmpty returns false for these fields but true for the unseeded
			// text fields, which stay null.
			LRString = "-";
			RealLRString = "-";
			OPRString = "-";
			ROIString = "-";
			BERString = "-";
			DeltaString = "-";
			GammaString = "-";
			ThetaString = "-";
			VegaString = "-";
			HV_W13String = "-";
			HV_W26String = "-";
			HV_W4String = "-";
			HV_W52String = "-";
			HV_W8String = "-";
			ImpVolString = "-";
			YCloseImpVolString = "-";
			PreImpVolString = "-";
			RhoString = "-";
			MIVString = "-";
			ATMCIVString = "-";
			ATMPIVString = "-";
			BIVString = "-";
			BIV2String = "-";
			BIV3String = "-";
			BIV4String = "-";
			BIV5String = "-";
			SIVString = "-";
			SIV2String = "-";
			SIV3String = "-";
			SIV4String = "-";
			SIV5String = "-";
			CPIVString = "-";
			MarginString = "-";
			ImpVolChangeString = "-";
			ImpVolChangePercentString = "-";
			// TheoryString is seeded even though no long shares its stem.
			TheoryString = "-";
			ExtValString = "-";
			TVString = "-";
			ATVString = "-";
			YTVString = "-";
			YATVString = "-";
			IntValString = "-";
			CallDString = "-";
			YCallDString = "-";
			PutDString = "-";
			YPutDString = "-";
			VolatilityString = "-";
			PreVolatilityString = "-";
			VolatilityChangeString = "-";
			VolatilityChangePercentString = "-";
			CIV25DString = "-";
			YCIV25DString = "-";
			PIV25DString = "-";
			YPIV25DString = "-";
			CIV10DString = "-";
			YCIV10DString = "-";
			PIV10DString = "-";
			YPIV10DString = "-";
			StraddleString = "-";
			YStraddleString = "-";
			PSkewString = "-";
			YPSkewString = "-";
			CSkewString = "-";
			YCSkewString = "-";
			StraddleStrikeString = "-";
			CharmString = "-";
			VannaString = "-";
			VommaString = "-";
			SpeedString = "-";
			ZommaString = "-";
			TDTimeString = "-";
			CDTimeString = "-";
			DTimeString = "-";
			CTRString = "-";
			YCTRString = "-";
			PTRString = "-";
			YPTRString = "-";
			RCTRString = "-";
			YRCTRString = "-";
			RPTRString = "-";
			YRPTRString = "-";
			FIVString = "-";
			YFIVString = "-";
			FCIV25String = "-";
			YFCIV25String = "-";
			FPIV25String = "-";
			YFPIV25String = "-";
			StraddleChangeString = "-";
			StraddleChangePercentString = "-";
			StraddleDollarChangeString = "-";
			StraddleDollarChangePercentString = "-";
			FIVChangeString = "-";
			FIVChangePercentString = "-";
			CSkewChangeString = "-";
			CSkewChangePercentString = "-";
			PSkewChangeString = "-";
			PSkewChangePercentString = "-";
			// The E0_ and C0_ string seeds follow their declaration order, 26 lines each,
			// including the CallD-before-PutD order.
			E0_ImpVolString = "-";
			E0_PreImpVolString = "-";
			E0_DeltaString = "-";
			E0_GammaString = "-";
			E0_VegaString = "-";
			E0_ThetaString = "-";
			E0_RhoString = "-";
			E0_CharmString = "-";
			E0_VannaString = "-";
			E0_VommaString = "-";
			E0_SpeedString = "-";
			E0_ZommaString = "-";
			E0_CallDString = "-";
			E0_PutDString = "-";
			E0_VolatilityString = "-";
			E0_CIV25DString = "-";
			E0_PIV25DString = "-";
			E0_CIV10DString = "-";
			E0_PIV10DString = "-";
			E0_PSkewString = "-";
			E0_CSkewString = "-";
			E0_RCTRString = "-";
			E0_RPTRString = "-";
			E0_FIVString = "-";
			E0_FCIV25String = "-";
			E0_FPIV25String = "-";
			C0_ImpVolString = "-";
			C0_PreImpVolString = "-";
			C0_DeltaString = "-";
			C0_GammaString = "-";
			C0_VegaString = "-";
			C0_ThetaString = "-";
			C0_RhoString = "-";
			C0_CharmString = "-";
			C0_VannaString = "-";
			C0_VommaString = "-";
			C0_SpeedString = "-";
			C0_ZommaString = "-";
			C0_CallDString = "-";
			C0_PutDString = "-";
			C0_VolatilityString = "-";
			C0_CIV25DString = "-";
			C0_PIV25DString = "-";
			C0_CIV10DString = "-";
			C0_PIV10DString = "-";
			C0_PSkewString = "-";
			C0_CSkewString = "-";
			C0_RCTRString = "-";
			C0_RPTRString = "-";
			C0_FIVString = "-";
			C0_FCIV25String = "-";
			C0_FPIV25String = "-";
			// The dollar strings and the ATVChanged strings come late in the list but are seeded
			// exactly like the rest.
			YATVDollarString = "-";
			ATVDollarString = "-";
			StraddleDollarString = "-";
			YStraddleDollarString = "-";
			ATVChangedString = "-";
			ATVChangedPercentString = "-";
			ATVDollarChangedString = "-";
			ATVDollarChangedPercentString = "-";
			EvaVolString = "-";
			UserVolString = "-";
			IV_OpenString = "-";
			IV_HighString = "-";
			IV_LowString = "-";
			CSkew_OpenString = "-";
			CSkew_HighString = "-";
			CSkew_LowString = "-";
			PSkew_OpenString = "-";
			PSkew_HighString = "-";
			PSkew_LowString = "-";
			IV_AVGString = "-";
			CRIV1String = "-";
			CRIV2String = "-";
			CIIV1String = "-";
			CIIV2String = "-";
			CIIV3String = "-";
			PRIV1String = "-";
			PRIV2String = "-";
			PIIV1String = "-";
			PIIV2String = "-";
			// This closes the seeding. Any string property added to the class stays null, and any
			// long stays 0, unless a line for it is added to this constructor.
			PIIV3String = "-";
		}
	}
}
