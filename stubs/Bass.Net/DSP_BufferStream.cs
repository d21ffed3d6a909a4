// Stand-in for Bass.Net's Un4seen.Bass.Misc.DSP_BufferStream: a DSP that copies the sample data of
// the channel it is set on into a buffer. Here it keeps the channel and priority it is given; with
// no decoder behind the stand-in there is no sample data to copy.
namespace Un4seen.Bass.Misc
{
    public class DSP_BufferStream
    {
        public int ChannelHandle { get; set; }
        public int DSPPriority { get; set; }
        public bool IsAssigned { get; private set; }

        /// <summary>Sets the DSP on ChannelHandle; false when that is no channel.</summary>
        public bool Start()
        {
            IsAssigned = Bass.IsChannel(ChannelHandle);
            return IsAssigned;
        }
    }
}
