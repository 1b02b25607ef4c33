/*
 * The CSSClass slot here holds a Windows Forms file dialog filter string of description|pattern
 * pairs, not CSS.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum FileDialogFilterType
    {
        [CSSClass("All files (*.*)|*.*")]
        AllFiles,
        [CSSClass("Image Files(*.bmp;*.jpg;*.gif;*.jpeg;*.png)|*.bmp;*.jpg;*.gif;*.jpeg;*.png|All files (*.*)|*.*")]
        Images,
        [CSSClass("Document Files(*.pdf;*.docx;*.doc;*.xlsx;*.xls)|*.pdf;*.docx;*.doc;*.xlsx;*.xls|All files (*.*)|*.*")]
        Documents
    }
}
