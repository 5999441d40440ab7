namespace FileTransfer
{
    public class OpTimer
    {
        private System.Timers.Timer timer;
        private FileController controller = null;

        //-------< Construction sets timer >-------------
        public OpTimer(FileController fileController, int Num)
        {
            controller = fileController;
            timer = new System.Timers.Timer();
            timer.Enabled = true;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTheTimedEvent);
            controller.EnableTimer(this, Num);
            timer.Interval = 40000; // set the timer for forty seconds 
        }


        //-----< removes the operation object from the fileconteroller if timed out >----
        private void OnTheTimedEvent(object sender,
        System.Timers.ElapsedEventArgs e)
        {
            timer.Enabled = false;
            controller.RemoveTimer(this);
        }

    }
}
