using System;

namespace EvneVex.UI.WizardFramework.ViewModels
{
    /// <summary>
    /// A Flags enum that covers the visibility of each button on the Windows.
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        /// <summary>
        /// No buttons.
        /// </summary>
        None = 0,

        /// <summary>
        /// The PreviousButton enables navigation to the previous page.
        /// </summary>
        PreviousButton = 1 << 0,

        /// <summary>
        /// The NextButton enables navigation to the next page.
        /// </summary>
        NextButton = 1 << 1,

        /// <summary>
        /// The FinishButton enables the user to finish the wizard.
        /// </summary>
        FinishButton = 1 << 2,

        /// <summary>
        /// The CancelButton enables the user to cancel the remainder of the wizard.
        /// </summary>
        CancelButton = 1 << 3,

        /// <summary>
        /// The CustomButton1 enables the user to exercise a page-specific behavior of some kind.
        /// </summary>
        CustomButton1 = 1 << 4,
        /// <summary>
        /// The CustomButton2 enables a second page-specific behavior. It is left out of
        /// AllNonCustom, which is 1 | 2 | 4 | 8 = 15. Values combine as bits, so a new button needs
        /// the next unused shift, 1 &lt;&lt; 6.
        /// </summary>
        CustomButton2 = 1 << 5,

        /// <summary>
        /// Shortcut for all buttons that are not custom buttons.
        /// </summary>
        AllNonCustom = PreviousButton | NextButton | FinishButton | CancelButton,
    }
}
