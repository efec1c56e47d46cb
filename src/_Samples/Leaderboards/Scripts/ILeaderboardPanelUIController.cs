/*
 * Leaderboard panel contract: reload by a data key, or fill from string-to-int pairs.
 */
using System.Collections.Generic;

namespace DraneVik
{
    public interface ILeaderboardPanelUIController
    {
        void UpdateDatas(string dataKey = "highscore");
        void SetDatas(IDictionary<string, int> datas);
    }
}
