// Stand-in for the ERP client's UI API (SAPbouiCOM), not the real library: the enums with the
// values that the add-on names.
namespace SAPbouiCOM
{
    public enum BoLanguages
    {
        ln_Czech_Cz, ln_Danish, ln_Dutch, ln_English, ln_English_Cy, ln_English_Gb, ln_Finnish,
        ln_French, ln_German, ln_Greek, ln_Hungarian, ln_Italian, ln_Japanese_Jp, ln_Norwegian,
        ln_Polish, ln_Portuguese, ln_Portuguese_Br, ln_Russian, ln_Slovak_Sk, ln_Spanish,
        ln_Spanish_La, ln_Swedish, ln_Chinese, ln_TrdtnlChinese_Hk, ln_Korean_Kr, ln_Hebrew
    }
    /// <summary>
    /// Holds only the event types the add-on names, numbered from 0; the library gives them other
    /// values, such as -1 for et_ALL_EVENTS.
    /// </summary>
    public enum BoEventTypes { et_ALL_EVENTS, et_CLICK, et_ITEM_PRESSED, et_FORM_LOAD, et_FORM_CLOSE, et_FORM_UNLOAD }
    public enum BoProgressBarEventTypes { pbet_ProgressBarCreated, pbet_ProgressBarStopped }
    public enum BoAppEventTypes { aet_ShutDown }
    public enum BoFormItemTypes { it_BUTTON, it_COMBO_BOX, it_EDIT, it_MATRIX }
    public enum BoDataType { dt_SHORT_TEXT, dt_LONG_TEXT }
    public enum BoFormBorderStyle { fbs_Fixed }
    public enum BoCreatableObjectType { cot_FormCreationParams }
    public enum BoCellClickType { ct_Regular }
    public enum BoMessageTime { bmt_Medium }
    public enum BoStatusBarMessageType { smt_Error, smt_Success }
}
