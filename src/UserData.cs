using System.Collections.Generic;

namespace 摸鱼神器
{
    /// <summary>
    /// The user's settings as saved in userConfig.json: the shelf and the boss key.
    /// </summary>
    public class UserData
    {
        public List<HistoryMoudel> histories { get; set; } = new List<HistoryMoudel>();
        public string lbj { get; set; }
    }
}
