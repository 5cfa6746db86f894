using DRReportDNC;

namespace Norrelix.Enumerators
{
    /// <summary>
    /// Lists a node's step children first, then its children; a null node lists the top level.
    /// </summary>
    public partial class ReportItemEnumerator
    {
        private void Initialize(IReport report, INode node)
        {
            this.report = report;
            this.node = node;
            Reset();
        }

        /// <summary>
        /// After the last item Current is null, and MoveNext keeps returning false.
        /// </summary>
        public bool MoveNext()
        {
            movedToNextItem = true;

            while (!childrenCompleted)
            {
                if (currentNode == null)
                {
                    currentNode = GetChildInternal(node);
                    if (currentNode != null)
                    {
                        return true;
                    }
                }
                else if (report.MoveNext(currentNode))
                {
                    return true;
                }
                else
                {
                    currentNode.Dispose();
                    currentNode = null;
                }

                // The current list is done: the step children lead to the children, and those end
                // the walk.
                if (!stepChildrenCompleted)
                {
                    stepChildrenCompleted = true;
                    GetChildInternal = report.GetChild;
                }
                else
                {
                    childrenCompleted = true;
                }
            }

            return false;
        }

        public void Reset()
        {
            currentNode?.Dispose();
            currentNode = null;
            movedToNextItem = false;
            stepChildrenCompleted = false;
            childrenCompleted = false;
            GetChildInternal = report.GetStepChild;
        }
    }
}
