namespace ClassLib.Core
{
    /// <summary>
    /// How an alert is shown: sound, alert window, e-mail.
    /// </summary>
    public class CAlertBoxParams
    {
        #region public properties

        // the parameters new alerts start with
        public static CAlertBoxParams DefaultParams { get; set; } = new CAlertBoxParams();

        public bool PlaySound { get; set; }
        public bool PlaySoundOnce { get; set; }
        public bool ShowAlertWin { get; set; }
        public bool AutoCloseAlertWin { get; set; }
        public bool SendEmail { get; set; }
        #endregion

        #region constructors

        /// <summary>
        /// A new instance plays its sound once and opens the alert window. The window is not closed
        /// automatically, and no e-mail is sent.
        /// </summary>
        public CAlertBoxParams()
        {
            PlaySound = true;
            PlaySoundOnce = true;
            ShowAlertWin = true;
            AutoCloseAlertWin = false;
            SendEmail = false;
        }

        /// <summary>
        /// Copies every flag, so the copy can be changed without touching the source, for example
        /// DefaultParams. boxParams must not be null.
        /// </summary>
        public CAlertBoxParams(CAlertBoxParams boxParams)
        {
            PlaySound = boxParams.PlaySound;
            PlaySoundOnce = boxParams.PlaySoundOnce;
            ShowAlertWin = boxParams.ShowAlertWin;
            AutoCloseAlertWin = boxParams.AutoCloseAlertWin;
            SendEmail = boxParams.SendEmail;
        }
        #endregion
    }
}
