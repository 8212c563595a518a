/*
 * Declares the single-method contract Task uses to produce command strings from arguments.
 */
using System.Collections.Generic;

namespace Medium
{
    interface IGetter
    {
        List<string> Get(List<string> list, Database database);
    }
}
