using System;
using System.Text;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
	public class SolrotiaMagneticTracks : MagneticTracks
	{
		/// <summary>
		/// Both constants encode the same override date in two orders; they must stay in step.
		/// </summary>
		const string _expDateOverrideMMYY = "1249";
		const string _expDateOverrideYYMM = "4912";

		private string _ekTrack2;

		public static string ExpDateOverrideAsMMYY
		{
			get { return _expDateOverrideMMYY; }
		}

		public string EkTrack2
		{
			get { return _ekTrack2; }
			set { _ekTrack2 = value; }
		}

		public SolrotiaMagneticTracks() {}

		public SolrotiaMagneticTracks(string track1, string track2, string track3, string ekTrack2) :
		base (track1, track2, track3)
		{
			EkTrack2 = ekTrack2;

			// we need to overwrite the exp date
			// this relies on the assumption that
			// - the exp date is after the seperator ('=' or "D")
			// - it is yyMM

			int sepPos = track2 != null ? track2.IndexOf('=') : -1;
			
			if(sepPos == -1 && track2 != null)
			{
				sepPos = track2.IndexOf('D');
			}

            // if the track is masked , there is no need to touch it
			if(sepPos == -1)
			{
				return;
			}
			
			StringBuilder sb = new StringBuilder(track2);
			
			// Overwrites the four characters after the separator with the YYMM override; track2
			// must have at least four characters past it or the indexer throws.
			for(int i=0;i<4;i++)
			{
				sb[sepPos + 1 + i] = _expDateOverrideYYMM[i];
			}
			
			Track2 = sb.ToString();
		}
	}
}
