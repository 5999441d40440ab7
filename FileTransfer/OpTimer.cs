namespace FileTransfer
{
    public class OpTimer
    {
        private System.Timers.Timer T;
        private FileController F = null;

        //-------< Construction sets timer >-------------
        public OpTimer(FileController Fcont, int Num)
        {
            F = Fcont;
            T = new System.Timers.Timer(); ;
            T.Enabled = true;
            T.Elapsed += new System.Timers.ElapsedEventHandler(OnTheTimedEvent);
            F.EnableTimer(this, Num);
            T.Interval = 40000; // setw timer for fourty seconds 
        }


        //-----< removes the operation object from the fileconteroller if timed out >----
        private void OnTheTimedEvent(object sender,
        System.Timers.ElapsedEventArgs e)
        {
            T.Enabled = false;
            F.RemoveTimer(this);
        }

    }
}
