namespace Velmeren.Framework
{
    /// <summary>
    /// OCXO
    /// </summary>
    public interface IVelmerenUserInfo
    {
        /// <summary>
        /// {ID
        /// </summary>
        string UserId { get; }

        /// <summary>
        /// {
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// pX[h
        /// </summary>
        string Password { get; }

        /// <summary>
        /// OCԂǂ
        /// </summary>
        bool IsLogin { get; }
    }
}
