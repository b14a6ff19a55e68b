namespace Application.Dto
{
    /// <summary>
    /// Native branding of a company; Logo is the image as a Base64 string.
    /// </summary>
    public class BrandingDto
    {
        public string CompanyName { get; set; }
        public string Logo { get; set; }
    }
}
