/*
 * Exposes HTTP endpoints that list, read, create, update, soft-delete and restore secure objects
 * through the EF Core context, and uses AutoMapper to convert between input models, entities and
 * output models. Each successful write saves first and then publishes a matching event carrying
 * the object's id. Deletion only marks a row inactive and stamps a deletion time. Reads, update
 * and delete see only active rows, while restore looks a row up by id whatever its state. Only the
 * two read endpoints are marked to allow anonymous callers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using JKang.EventBus;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.EventBus.Events;
using ElmeRex.Web.API.Input.Models;
using ElmeRex.Web.API.Output.Models;

namespace ElmeRex.Web.API.Controllers
{
    public class SecureObjectsController : ApiBaseController
    {
        private readonly IEventPublisher _eventBus;

        public SecureObjectsController(
            ILogger<SecureObjectsController> logger,
            ElmeRexContext context,
            IMapper mapper,
            IEventPublisher eventBus) : base(logger, context, mapper)
        {
            _eventBus = eventBus;
        }

        [HttpGet]
        [AllowAnonymous]
        public async Task<ActionResult<List<SecureObjectOutputModel>>> GetSecureObjects()
        {
            // The list is read-only, so change tracking is skipped. Ordering by Id keeps the list
            // order stable between calls.
            var secureObjectsQuery = _context.SecureObjects
                .AsNoTracking()
                .Where(item => item.IsActive)
                .OrderBy(item => item.Id);

            // ProjectTo turns the mapping into the SQL select, so only the output model's columns
            // are fetched.
            var secureObjects = await _mapper
                .ProjectTo<SecureObjectOutputModel>(secureObjectsQuery)
                .ToListAsync();

            return Ok(secureObjects);
        }

        [HttpGet("{id:int}")]
        [AllowAnonymous]
        public async Task<ActionResult<SecureObjectOutputModel>> GetSecureObject(int id)
        {
            // This tracked lookup only decides between 404 and success. SingleOrDefaultAsync
            // throws if more than one active row has this id.
            var secureObject = await _context.SecureObjects
                .Where(item => item.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (secureObject == null)
                return NotFound($"Secure object with id {id} was not found");

            var secureObjectQuery = _context.SecureObjects
                .AsNoTracking()
                .Where(item => item.IsActive)
                .Where(item => item.Id == id);

            // The response comes from a separate projected query. SingleAsync expects exactly one
            // row, which the check above has just established.
            var secureObjectOutput = await _mapper
                .ProjectTo<SecureObjectOutputModel>(secureObjectQuery)
                .SingleAsync();

            return Ok(secureObjectOutput);
        }

        [HttpPost]
        public async Task<ActionResult<SecureObjectOutputModel>> AddSecureObject(
            [FromBody] SecureObjectCreateUpdateInputModel model)
        {
            // The input model is mapped to a new entity, which the context then tracks as added.
            var secureObject = _mapper.Map<SecureObjectModel>(model);
            _context.Add(secureObject);
            // The event and the Created response both use secureObject.Id, so they come after the
            // save.
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new SecureObjectCreatedEvent(secureObject.Id));
            // Returns 201 with a location pointing at GetSecureObject for the new id, and a body
            // mapped from the saved entity.
            return CreatedAtAction(nameof(GetSecureObject), new { id = secureObject.Id }, _mapper.Map<SecureObjectOutputModel>(secureObject));
        }

        [HttpPut("{id:int}")]
        public async Task<ActionResult> UpdateSecureObject(int id,
            [FromBody] SecureObjectCreateUpdateInputModel model)
        {
            var secureObject = await _context.SecureObjects
                .Where(item => item.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (secureObject == null)
                return NotFound($"Secure object with id {id} was not found");

            // Mapping onto the tracked entity copies the input's values into it, so
            // SaveChangesAsync writes them as an update of this row.
            secureObject = _mapper.Map(model, secureObject);
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new SecureObjectUpdatedEvent(id));
            return Ok();
        }

        [HttpDelete("{id:int}")]
        public async Task<ActionResult> DeleteSecureObject(int id)
        {
            var secureObject = await _context.SecureObjects
                .Include(item => item.VideoComplexes)
                .Where(item => item.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (secureObject == null)
                return NotFound($"Secure object with id {id} was not found");

            // The row is kept. With IsActive false it drops out of every active-only query here,
            // and Restore can bring it back.
            secureObject.IsActive = false;
            secureObject.DateDeleted = System.DateTime.UtcNow;

            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new SecureObjectDeletedEvent(id));
            return Ok();
        }

        [HttpPost("{id:int}/restore")]
        public async Task<ActionResult> Restore(int id)
        {
            // There is no IsActive filter, so deleted rows are found. Restoring an already active
            // row still clears DateDeleted and publishes the event.
            var secureObject = await _context.SecureObjects
                .Include(item => item.VideoComplexes)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (secureObject == null)
                return NotFound($"Secure object with id {id} was not found");

            secureObject.IsActive = true;
            secureObject.DateDeleted = null;

            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new SecureObjectRestoredEvent(id));
            return Ok();
        }
    }
}
