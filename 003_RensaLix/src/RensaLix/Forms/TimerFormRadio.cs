using System;

namespace RensaLix.Forms
{
    /// <summary>
    /// The online radio's schedule (CalbeRio.timerBt): TimerForm, with the length going to
    /// CalbeRio.RecordingTime.
    /// </summary>
    public class TimerFormRadio : TimerForm
    {
        protected override void SetRecordingTime(TimeSpan time)
        {
            CalbeRio.RecordingTime = time;
        }
    }
}
