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
    /// Returns 0 when the state has the Stopped or Aborted flag, whatever other flags (Background,
    /// AbortRequested) it has beside them.
    /// </summary>
    public int Running(Thread thread)
    {
        int rslt;

        switch (thread.ThreadState & (System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Aborted))
        {
            case System.Threading.ThreadState.Stopped:
            case System.Threading.ThreadState.Aborted:
            case System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Aborted:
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
