using System.Collections.Generic;

namespace piece
{
    /// <summary>
    /// A model: the folder of its piece images and its pieces, each in the text form that
    /// Poligono.load reads.
    /// </summary>
    public class modello
    {
        public string path;
        private List<string> _pezzi;

        public modello(string path, List<string> pezzi)
        {
            this.path = path;
            _pezzi = pezzi;
        }

        public List<string> getVr2()
        {
            return _pezzi;
        }
    }
}
