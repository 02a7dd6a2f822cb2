using System.Collections.Generic;

/// <summary>
/// Hands out slot indexes 0 to maxthread-1; each caller must give its slot back with
/// setThreadFalse.
/// </summary>
public class ThreadHelpers
{
    private readonly object lockDictThread = new object();
    private Dictionary<int, bool> dictThread = new Dictionary<int, bool>(); // index:bool
    public int maxthread = 0;

    public ThreadHelpers(int maxthread)
    {
        this.maxthread = maxthread;
        for (int i = 0; i < maxthread; i++)
        {
            dictThread[i] = false; // khoi tao la ranh
        }
    }

    public int getIndexThread()
    {
        lock (lockDictThread)
        {
            for (int i = 0; i < this.maxthread; i++)
            {
                if (this.dictThread[i] == false) // thread tại i đang rảnh
                {
                    this.dictThread[i] = true; // đánh dấu là bận
                    return i;
                }
            }
        }
        // -1 means every slot is busy.
        return -1;
    }

    public void setThreadFalse(int i)
    {
        lock (lockDictThread)
        {
            // An index outside 0 to maxthread-1 adds a new entry that getIndexThread never checks.
            this.dictThread[i] = false; // đánh dấu lại đang rảnh
        }
    }
}
