    /// <summary>
    /// Plain data pair: a social id and a user name.
    /// </summary>
    public class FakePlayer
    {
        public string socialId;
        public string userName;
    }
