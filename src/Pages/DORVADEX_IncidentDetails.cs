/*
 * Four codes, numbered 1 to 4: cancel, review confirm, review delete and empty.
 */
namespace traffic4all.Pages
{
    public enum DORVADEX_IncidentDetails 
    {
        DORVADEXIncidentCancel = 1,

        DORVADEXIncidentReviewConfirm = 2,

        DORVADEXIncidentReviewDelete = 3,

        DORVADEXIncidentEMPTY = 4
    }
}
