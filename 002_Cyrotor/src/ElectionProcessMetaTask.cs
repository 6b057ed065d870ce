/*
 * Election task that first runs its own prerequisite check and, if that succeeds, runs a list of
 * subtasks built from its SubTaskReference entries, in array order.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class ElectionProcessMetaTask : ElectionProcessTask
{
    public ElectionProcessMetaTask(ElectionProcessMetaTaskDefinition taskDefinition) : base(taskDefinition)
    {
        this.metaTaskDefinition = taskDefinition;
        // Without subtask references, subTasks stays null and Execute performs only the
        // prerequisite check.
        if (this.metaTaskDefinition.SubTaskReferences == null)
        {
            return;
        }
        this.subTasks = new ElectionProcessTask[this.metaTaskDefinition.SubTaskReferences.Length];
        for (int i = 0; i < this.subTasks.Length; i++)
        {
            ElectionProcessTaskDefinition definition = null;
            XmlNamedReference.GetInstanceFromXmlReference<ElectionProcessTaskDefinition>(this.metaTaskDefinition.SubTaskReferences[i], ref definition);
            if (definition != null)
            {
                this.subTasks[i] = definition.BuildElectionProcessTask();
            }
        }
    }

    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }
        if (this.subTasks == null)
        {
            yield break;
        }
        int taskIndex = 0;
        // Succeed is not rechecked between subtasks; the ElectionProcess loop checks it once this
        // whole task returns.
        while (taskIndex < this.subTasks.Length)
        {
            ElectionProcessTask currentTask = this.subTasks[taskIndex];
            yield return currentTask.Execute(electionContext);
            taskIndex++;
        }
        yield break;
    }

    protected ElectionProcessTask[] subTasks;

    protected ElectionProcessMetaTaskDefinition metaTaskDefinition;
}
