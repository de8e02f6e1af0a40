/*
 * Holds one delivery destination as plain settable properties: contact details, street address
 * parts, free-text notes, decimal lat and lng coordinates, and a decimal delivery fee, none of
 * them validated or derived here.
 */
namespace ralnoTia.Models.JsonObject
{
    public class DeliveryAddress
    {
        public int Id { get; set; }
        public string Phone { get; set; }
        public string Notes { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Optional { get; set; }
        public string OrderNotes { get; set; }
        public string PrivateNotes { get; set; }
        public decimal lat { get; set; }
        public decimal lng { get; set; }
        public decimal DeliveryFee { get; set; }
    }
}
