using Common.Enums;

namespace Application.Models
{
    /// <summary>
    /// The chosen second factor, the code received for it and the PinHash that code answers.
    /// </summary>
    public class MfaDataDto
    {
        public MfaType MfaType { get; set; }
        public string Code { get; set; }
        public string PinHash { get; set; }
    }
}
