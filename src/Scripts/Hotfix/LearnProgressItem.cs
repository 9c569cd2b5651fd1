/*
 * Shows a row of project progress cells. SetProgress stores the state and sets numItems, and GList
 * then calls OnFillProgressItem for each cell. Cells before current are full, the current cell
 * shows percent, and later cells are empty.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class LearnProgressItem
    {
        private GList progressList;
        private int current;
        private int total;
        private int percent;
        private bool corrected;
        
        public LearnProgressItem(GComponent root)
        {
            progressList = root.GetChild("list").asList;
            progressList.itemRenderer = OnFillProgressItem;
        }

        void OnFillProgressItem(int index, GObject obj)
        {
            var item = obj.asCom;
            if (index == 0)
            {
                // A single-project row labels its first cell "开始". Otherwise the first cell is
                // labelled as project 1.
                item.GetChild("start").text = total == 1 ? "开始" : "项目1";
                item.GetController("type").selectedIndex = 0;
            }
            else
            {
                item.GetController("type").selectedIndex = 1;
                item.GetChild("title").text = $"项目{index + 1}";
            }

            item.GetController("isEnd").selectedIndex = 0;
            if (index == total - 1)
            {
                item.GetChild("end").text = corrected ? "报告" : "完成";
                item.GetController("isEnd").selectedIndex = 1;
            }
            
            var progress = obj.asCom.GetChild("progress").asProgress;
            // For example, current=1, total=3 and percent=40 give cell 0 the value 100 with status
            // 0, cell 1 the value 40 with status 1, and cell 2 the value 0 with status 2.
            progress.value = (index < current) ? 100 : (index == current) ? percent : 0;
            item.GetController("status").selectedIndex = (index < current) ? 0 : (index == current) ? 1 : 2;
            // The "true" page is used only when corrected is set and current equals total, meaning
            // every project is done.
            item.GetController("corrected")?.SetSelectedPage(corrected && current == total ? "true" : "false");
            // A percent of -1 forces status 2 on every cell.
            if (percent == -1)
            {
                item.GetController("status").selectedIndex = 2;
            }
        }
        
        public void SetProgress(int current, int total, int percent, bool corrected = false)
        {
            this.current = current;
            this.total = total;
            this.percent = percent;
            this.corrected = corrected;
            // Setting columnCount to total keeps all cells on one row.
            progressList.columnCount = total;
            progressList.numItems = total;
        }
    }
}
