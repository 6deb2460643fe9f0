namespace VBECS.VistALinkRepository.Entities
{
    /// <summary>
    /// An entity for which the VistALink repository will use as a valid accession area.
    /// </summary>
    internal class AccessionAreaEntity
    {
        /// <summary>
        /// Gets or sets the Accession Area id.
        /// </summary>
        /// <value>The Accession Area id.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Accession Area name.
        /// </summary>
        /// <value>The Accession Area name.</value>
        public string Name { get; set; }
    }
}
