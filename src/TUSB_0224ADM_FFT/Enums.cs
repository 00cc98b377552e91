namespace TUSB_0224ADM_FFT
{
    public enum GainSel : byte
    {
        Gain1,
        Gain3,
        Gain10,
    }

    public enum AttSel : byte
    {
        Att0dB,      //入力5V
        Att20dB      //入力50V
    }

    public enum CoupleSel : byte
    {
        DC,          //DC結合
        AC           //AC結合
    }

    /// <summary>
    /// DC and AC list the same ranges in the same order. Each range is about a third of the
    /// previous one.
    /// </summary>
    public enum InputSelect : byte
    {
        DC_10V,      //入力±10V
        DC_3_3V,     //入力±3.3V
        DC_1V,       //入力±1V
        DC_0_33V,    //入力±0.33V
        DC_0_1V,     //入力±0.1V
        AC_10V,      //入力±10V
        AC_3_3V,     //入力±3.3V
        AC_1V,       //入力±1V
        AC_0_33V,    //入力±0.33V
        AC_0_1V      //入力±0.1V
    };

    /// <summary>
    /// The byte value of each member indexes the clock-limit table in
    /// FFTAnalyserSettings.CreateADMSettings. Inserting or reordering members breaks that lookup.
    /// The fixed clocks come in groups of four, each half the previous.
    /// </summary>
    public enum ClockSource : byte
    {
        Clk512k,    //512kHz
        Clk256k,    //256kHz
        Clk128k,    //128kHz
        Clk64k,     //64kHz
        Clk400k,    //400kHz
        Clk200k,    //200kHz
        Clk100k,    //100kHz
        Clk50k,     //50kHz
        Clk352_865k,//352.865kHz
        Clk176_432k,//176.432kHz
        Clk88_2162k,//88.2162kHz
        Clk44_1081k,//44.1081kHz
        Clk384k,    //384kHz
        Clk192k,    //192kHz
        Clk96k,     //96kHz
        Clk48k,     //48kHz
        /// <summary>
        /// The external-clock rows all use the limits 0..256.
        /// </summary>
        ClkEx32,    //外部クロック32xf[Hz]
        ClkEx64,    //外部クロック64xf[Hz]
        ClkEx128,   //外部クロック128xf[Hz]
        ClkEx256    //外部クロック256xf[Hz]
    }

    public enum TriggerInSel : byte
    {
        Ch1,        //Ch1
        Ch2         //Ch2
    }

    public enum Triggermode : byte
    {
        AnaRise,    //アナログ入力の立ち上がりエッジ
        AnaFall,    //アナログ入力の立下りエッジ
        AnaWinIn,   //アナログ入力が窓の中に入ったとき
        AnaWinOut,  //アナログ入力が窓の外に出たとき
        DigRise,    //外部デジタル入力(0→1)のスレッショルドを通過したとき
        DigFall,    //外部デジタル入力(1→0)のスレッショルドを通過したとき
        Software    //ソフトウェアトリガ
    }

    public enum OperationMode : byte
    {
        Continuance, //トリガを掛けない
        Trigger      //トリガを掛ける
    }

    public enum SampleChannel : byte
    {
        Both,    //両方
        Ch1Only, //Ch1Only
        Ch2Only  //Ch2Only
    }

    public enum FilterSel : byte
    {
        FIL1,          //FIL1
        FIL2           //FIL2
    }

    public enum Channel : byte
    {
        CH1,
        CH2
    }

    public enum ScaleMode
    {
        LOGARITHMIC,
        LINEAR
    }
    /// <summary>
    /// No underlying type is given, so the members are int values 0..5. FFTAnalyserSettings
    /// defaults to HAMMING.
    /// </summary>
    public enum WindowFunction
    {
        RECT, HANN, HAMMING, FLAT_TOP, SINE, BLACKMAN
    }
}
