/*
 * Gates the application behind a registration code and, in trial mode, a countdown. IsRegistered
 * builds the expected code from the owner name and a checksum of the executable name, then
 * compares it with the code stored through Settings. A Windows Forms timer is created by the first
 * access to Seconds, ApplicationNeedsRegister or IsRegistered. It ticks every five seconds and
 * stops once the application counts as registered. It raises TrialTimeElapsed once the counted
 * time passes Seconds.
 */
using System;
using System.Windows.Forms;

namespace brariZa.Misc
{
    /// <summary>
    /// Diese Klasse verwaltet die Registrierung im Trial Mode
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// Setze die Verbleibende Zeit, bevor die Anwendung abbricht.
        /// </summary>
        public static int Seconds
        {
            get
            {
                return seconds;
            }
            set
            {
                // Setting a value creates the timer first, so the countdown starts as soon as a
                // limit is assigned; assigning 0 stops and disposes the timer instead.
                InitTimer();

                seconds = value;

                if (seconds == 0)
                {
                    RegistrationTimer.Enabled = false;
                    RegistrationTimer.Dispose();
                }
            }
        }

        private static int seconds = 0; // 0 = no Trial-Mode at all, > 0 Trial Mode active

        // Timer
        private static Timer RegistrationTimer = null;
        /// <summary>
        /// Seconds counted so far; each tick adds 5, and the total is compared with seconds.
        /// </summary>
        private static int RegistrationSeconds = 0;

        public static event EventHandler TrialTimeElapsed = null;

        // Variante (Version)
        private static int mVariant = 0;

        // application needs register ( default = true )
        private static bool mApplicationNeedsRegister = true;

        /// <summary>
        /// Individual Dichte für die Verschlüsselung des Registrierungscodes
        /// </summary>
        public static int Variant
        {
            get
            {
                // 0 marks the checksum as not yet computed, so an empty executable name, whose sum
                // is 0, is summed again on every read.
                if (mVariant == 0)
                {
                    mVariant = GetModuleChecksum();
                }
                return mVariant;
            }
        }

        /// <summary>
        /// GetModuleChecksum
        /// </summary>
        /// <returns>int - Checksumme des Moduls</returns>
        private static int GetModuleChecksum()
        {
            // The checksum adds the character codes of the executable name; for a name "ab" that
            // is 97 + 98 = 195.
            string fname = mcTools.ExecutableName;
            int chk = 0;
            foreach (char strArr in fname)
            {
                chk = chk + strArr;
            }
            return chk;
        }

        /// <summary>
        /// Anwendung muss registriert werden
        /// </summary>
        public static bool ApplicationNeedsRegister
        {
            get
            {
                InitTimer();
                return mApplicationNeedsRegister;
            }
            set
            {
                InitTimer();
                mApplicationNeedsRegister = value;
            }
        }

        /// <summary>
        /// Registrierungscode abfragen/setzen
        /// </summary>
        public static string RegistrationCode
        {
            get
            {
                return Settings.GetValue(Chars._76118c687d1b8a425, string.Empty);
            }
            set
            {
                // Registrierungscode aufnehmen
                Settings.SetValue(Chars._76118c687d1b8a425, value);
                // The new code is written to the settings file at once, not only in memory.
                Settings.Save();
            }
        }

        public static bool IsRegistered
        {
            get
            {
                // Without the registration requirement every check passes, and the timer isn't
                // even created on this path.
                if (!ApplicationNeedsRegister)
                {
                    return true;
                }

                InitTimer();
                // An empty stored code never matches, so an owner for whom
                // GenerateRegistrationCode returns an empty string can't become registered.
                if (RegistrationCode != string.Empty)
                {
                    if (GenerateRegistrationCode(mcTools.Owner, Variant) == RegistrationCode)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // Registrierungscode generieren
        private static string GenerateRegistrationCode(string Owner, int Variant)
        {
            string num_string;

            uint num = 0;

            // Owners longer than 10 characters keep only their first and last five, e.g.
            // "ABCDEFGHIJKL" becomes "ABCDE" + "HIJKL"; up to 10 characters the whole name is
            // used.
            if (Owner.Length > 10)
            {
                num_string = Owner.Substring(0, 5) + Owner.Substring(Owner.Length - 5);
            }
            else
            {
                num_string = Owner;
            }

            if (num_string == string.Empty)
            {
                return string.Empty;
            }

            int i = 0;

            do
            {
                num = num + num_string[i];
                i++;
            } while (num_string.Length > i);

            // Worked through: owner "Abc" sums 65 + 98 + 99 = 262, times 5 is 1310, and a Variant
            // of 195 gives 1505 before formatting.
            num = num * 5;
            num = num + (uint)Variant;

            // The text form follows the format string held in Chars, and the stored code must
            // equal it exactly.
            return num.ToString(Chars._76118c64353623d9a);
        }

        #region Timer

        private static void InitTimer()
        {
            if (RegistrationTimer == null)
            {
                RegistrationTimer = new Timer();
                RegistrationTimer.Interval = 5000;
                RegistrationTimer.Enabled = true;
                RegistrationTimer.Tick += new EventHandler(RegistrationTimer_Tick);
            }
        }

        /// <summary>
        /// Pause and Resume expect the timer to exist; until InitTimer has run, RegistrationTimer
        /// is still null.
        /// </summary>
        public static void Pause()
        {
            RegistrationTimer.Enabled = false;
        }

        public static void Resume()
        {
            RegistrationTimer.Enabled = true;
        }

        private static void RegistrationTimer_Tick(object sender, EventArgs e)
        {
            if (IsRegistered == true)
            {
                RegistrationTimer.Enabled = false;
                RegistrationTimer.Dispose();
            }

            // With seconds = 60 the 12th tick reaches 60, which isn't above it, so the event fires
            // on the 13th tick, about 65 s after the timer started.
            RegistrationSeconds = RegistrationSeconds + 5;

            if (RegistrationSeconds > seconds)
            {
                // Shutdown
                RegistrationTimer.Enabled = false;
                RegistrationTimer.Dispose();
                if (TrialTimeElapsed != null)
                {
                    TrialTimeElapsed(sender, EventArgs.Empty);
                }
            }
        }
    }
        #endregion
}
