namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Text;


	/// <summary>
	/// Some card providers sell terminals that store the entire
	/// payment algorithm inside a small box, so that the hosting
	/// software only needs to read magnetic stripe data and obtain
	/// the transaction result.
	/// Such terminals are not supported return a
	/// <code>CardPaymentChipData</code> object, but a
	/// <code>CardPaymentMagneticTracks</code> object.
	/// This class handles such data.
	/// </summary>
	/// 
	[Serializable]
    public class MagneticTracks : ElectronicData
    {
        /// <summary>
        /// Null tracks read back as empty, so they log with length 0.
        /// </summary>
        private string track1 = null;
        private string track2 = null;
        private string track3 = null;

        public string Track1
        {
            get
            {
                return track1 ?? string.Empty;
            }

            set
            {
                this.track1 = value;
            }
        }

        public string Track2
        {
            get
            {
                return track2 ?? string.Empty;
            }

            set
            {
                this.track2 = value;
            }
        }

        public string Track3
        {
            get
            {
                return track3 ?? string.Empty;
            }

            set
            {
                this.track3 = value;
            }
        }

        public MagneticTracks(string track1,string track2,string track3)
        {
            this.track1 = track1;
            this.track2 = track2;
            this.track3 = track3;
        }

        /// <summary>
        /// All three tracks start empty.
        /// </summary>
        public MagneticTracks() : this(string.Empty,string.Empty,string.Empty)
        {
        }

        /// <summary>
        /// Each track is written as one asterisk per character, so the log shows only lengths; e.g.
        /// a 37-character track 2 logs as 37 asterisks.
        /// </summary>
        public override string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(base.ToExtendedString());
            result.Append("Track1=\"");
            result.Append('*',Track1.Length);
            result.Append("\"\r\n");
            result.Append("Track2=\"");
            result.Append('*',Track2.Length);
            result.Append("\"\r\n");
            result.Append("Track3=\"");
            result.Append('*',Track3.Length);
            result.Append("\"\r\n");

            return result.ToString();
        }
    }
}
