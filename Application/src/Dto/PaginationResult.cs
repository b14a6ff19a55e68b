/*
 * Pairs a sequence of items with pagination info. The parameterless constructor starts with an
 * empty list and a new PaginationInfo, so neither property is null. The other constructor stores
 * its arguments as given, null included.
 */
using Domain;
using System.Collections.Generic;

namespace Application.Dto
{
    public class PaginationResult<T>
    {
        public PaginationResult(IEnumerable<T> result, PaginationInfo pagination)
        {
            Result = result;
            Pagination = pagination;
        }

        public PaginationResult()
        {
            Result = new List<T>();
            Pagination = new PaginationInfo();
        }

        public IEnumerable<T> Result { get; set; }
        public PaginationInfo Pagination { get; set; }
    }
}
