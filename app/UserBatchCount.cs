/*
 * Menu entry carrying a user name alongside its label; the creator sets both.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class UserBatchCount : IMenuItem
    {
        public string DisplayName { get; set; }
        public string UserName { get; set; }
    }
}
