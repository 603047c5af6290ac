/*
 * Describes a feed read-only: its title, item count, description and type.
 */
using System;

namespace com.ellerix.feeds {
    public interface Feed {
        String getTitle();
        int getNumberOfItems();
        String getDescription();
        String getType();
    }
}
