namespace Printer.Enum
{
    /// <summary>
    /// 打印字体大小(单位:px,像素，跟屏幕显示一致)
    /// 1-40(数值越小字体越小)
    /// </summary>
    public enum FontSize
    {
        /// <summary>
        /// 4px
        /// </summary>
        micro = 4,

        /// <summary>
        /// 6px
        /// </summary>
        Small = 6,

        /// <summary>
        /// 10px
        /// </summary>
        Normal = 10,

        /// <summary>
        /// 14px
        /// </summary>
        Large = 14,
        
        /// <summary>
        /// 16px
        /// </summary>
        Huge = 16,

        /// <summary>
        /// 1
        /// </summary>
        fontsize_1 = 1,

        /// <summary>
        /// 2
        /// </summary>
        fontsize_2 = 2,

        /// <summary>
        /// 3
        /// </summary>
        fontsize_3 = 3,

        /// <summary>
        /// 4
        /// </summary>
        fontsize_4 = 4,

        /// <summary>
        /// 5
        /// </summary>
        fontsize_5 = 5,
        
        /// <summary>
        /// 6
        /// </summary>
        fontsize_6 = 6,

        /// <summary>
        /// 7
        /// </summary>
        fontsize_7 = 7,

        /// <summary>
        /// 8
        /// </summary>
        fontsize_8 = 8,

        /// <summary>
        /// 9
        /// </summary>
        fontsize_9 = 9,

        /// <summary>
        /// 10
        /// </summary>
        fontsize_10 = 10,

        /// <summary>
        /// 11
        /// </summary>
        fontsize_11 = 11,

        /// <summary>
        /// 12
        /// </summary>
        fontsize_12 = 12,

        /// <summary>
        /// 13
        /// </summary>
        fontsize_13 = 13,

        /// <summary>
        /// 14
        /// </summary>
        fontsize_14 = 14,

        /// <summary>
        /// 15
        /// </summary>
        fontsize_15 = 15,

        /// <summary>
        /// 16
        /// </summary>
        fontsize_16 = 16,

        /// <summary>
        /// 17
        /// </summary>
        fontsize_17 = 17,

        /// <summary>
        /// 18
        /// </summary>
        fontsize_18 = 18,

        /// <summary>
        /// 19
        /// </summary>
        fontsize_19 = 19,

        /// <summary>
        /// 20
        /// </summary>
        fontsize_20 = 20,

        /// <summary>
        /// 21
        /// </summary>
        fontsize_21 = 21,

        /// <summary>
        /// 22
        /// </summary>
        fontsize_22 = 22,

        /// <summary>
        /// 23
        /// </summary>
        fontsize_23 = 23,

        /// <summary>
        /// 24
        /// </summary>
        fontsize_24 = 24,

        /// <summary>
        /// 25
        /// </summary>
        fontsize_25 = 25,

        /// <summary>
        /// 26
        /// </summary>
        fontsize_26 = 26,

        /// <summary>
        /// 27
        /// </summary>
        fontsize_27 = 27,

        /// <summary>
        /// 28
        /// </summary>
        fontsize_28 = 28,

        /// <summary>
        /// 29
        /// </summary>
        fontsize_29 = 29,

        /// <summary>
        /// 30
        /// </summary>
        fontsize_30 = 30,

        /// <summary>
        /// 31
        /// </summary>
        fontsize_31 = 31,

        /// <summary>
        /// 32
        /// </summary>
        fontsize_32 = 32,

        /// <summary>
        /// 33
        /// </summary>
        fontsize_33 = 33,

        /// <summary>
        /// 34
        /// </summary>
        fontsize_34 = 34,

        /// <summary>
        /// 35
        /// </summary>
        fontsize_35 = 35,

        /// <summary>
        /// 36
        /// </summary>
        fontsize_36 = 36,

        /// <summary>
        /// 37
        /// </summary>
        fontsize_37 = 37,

        /// <summary>
        /// 38
        /// </summary>
        fontsize_38 = 38,

        /// <summary>
        /// 39
        /// </summary>
        fontsize_39 = 39,

        /// <summary>
        /// 40
        /// </summary>
        fontsize_40 = 40,

        // Names the templates use. Xnn and FontTypenn are fontsize_nn; the word names keep the
        // sizes above (micro 4, Small 6, Normal 10, Large 14, Huge 16), with Smaller 5 and Medium 12.
        X10 = 10, X14 = 14, X20 = 20,
        FontType8 = 8, FontType9 = 9, FontType10 = 10, FontType11 = 11, FontType16 = 16, FontType20 = 20,
        Smaller = 5, Medium = 12,
        SmallFont = Small, NormalFont = Normal, MediumFont = Medium, LargeFont = Large, ExtraLargeFont = Huge,
        FONTSIZE_TINY = micro, FONTSIZE_SMALL = Small, FONTSIZE_MEDIUM = Medium, FONTSIZE_LARGE = Large
    }
}
