/*
 * One country's code, name and telephone dialling code.
 */
namespace Application.Dto
{
    public class CountryDto
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string DialCode { get; set; }
    }
}
