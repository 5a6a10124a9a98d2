/*
 * Splits a runner ID on underscores, taking the second part as the slot index and the third as the
 * name key, so "a_3_b" gives 3 and "b".
 */
using System;

namespace Telreto.ProjectD.Content.Helpers
{
    public class RunnerIDPasingHelper
    {
        // 러너 아이디는 슬롯세이브 내에 저장되어 있음. 두 가지를 추출합니다. (RUNNER_IDX, RUNNER_NAME_KEY)
        public static int ParseRunnerIndex(string runnerID) // 슬롯 인덱스
        {
            if (String.IsNullOrEmpty(runnerID))
            {
                return -1;
            }

            var ids = runnerID.Split('_');
            if (ids.Length > 1)
            {
                // A second part that is not an integer makes Convert.ToInt32 throw rather than
                // return -1.
                return Convert.ToInt32(ids[1]);
            }

            return -1;
        }

        public static string ParseRunnerNameKey(string runnerID)
        {
            if (String.IsNullOrEmpty(runnerID))
            {
                return string.Empty;
            }

            var ids = runnerID.Split('_');
            if (ids.Length > 2)
                return ids[2];

            return string.Empty;
        }
    }
}
