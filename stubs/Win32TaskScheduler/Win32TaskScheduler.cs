/*
 * Stand-in for the Win32TaskScheduler library, which keeps the products' tasks in the Windows task
 * scheduler. There is no task scheduler here: each call returns having changed nothing.
 */
namespace Win32TaskScheduler
{
    public static class Win32TaskSchedulerControl
    {
        public static void CreateSMUDTasks(string path)
        {
        }

        public static void DeleteSCUTasks()
        {
        }

        public static void DeletePhoenix360Tasks()
        {
        }
    }
}
