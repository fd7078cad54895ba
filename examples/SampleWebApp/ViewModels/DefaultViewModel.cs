/*
 * View model for the default page. It keeps a task list that starts empty rather than null, and
 * AddTask appends an item titled from NewTaskTitle and then clears that field.
 */
using System.Collections.Generic;

namespace SampleWebApp.ViewModels
{
    public class DefaultViewModel : SiteViewModel
    {
        public string NewTaskTitle { get; set; }

        public List<TaskItem> Tasks { get; set; } = new List<TaskItem>();

        public TaskItem LastTask { get; set; }

        public void AddTask()
        {
            Tasks.Add(new TaskItem { Title = NewTaskTitle });
            NewTaskTitle = "";
        }
    }

    public class TaskItem
    {
        public string Title { get; set; }

        public bool IsDone { get; set; }
    }
}
