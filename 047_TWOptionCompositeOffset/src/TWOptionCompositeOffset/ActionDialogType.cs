/*
 * Lists the dialog modes; None is zero, so it is the default value.
 */
namespace TWOptionCompositeOffset
{
    public enum ActionDialogType{
        None              = 0,
        MsgMode           = 1,
        ComPositeMode     = 2,
        ComPositeMode2    = 3,
        OffsetMode        = 4,
        OffsetMode2       = 5
    }
}
