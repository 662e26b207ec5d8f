using System;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

public class ThreadSync
{
	public unsafe sTelsalinInterfaces* _sdyalog;
	public unsafe ThreadMap* _map;
	public Thread _thread;
        
    /// <summary>
    /// Returns 0 only when the state is exactly Stopped or Aborted. Combined flag values such as
    /// AbortRequested|Stopped fall through to 1.
    /// </summary>
    public int Running(Thread thread)
    {
        int rslt;

        switch (thread.ThreadState)
        {
            case System.Threading.ThreadState.Stopped:
            case System.Threading.ThreadState.Aborted:
                rslt = 0;
                break;
            default:
                rslt = 1;
                break;
        }

        GC.KeepAlive(this);
        return rslt;
    }
}
