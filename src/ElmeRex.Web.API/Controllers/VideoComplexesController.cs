/*
 * Serves HTTP endpoints that read, create, change, soft-delete and restore video complexes of two
 * kinds, Piran and Bsp, and that send hardware commands to them. The shared VideoComplexes set is
 * queried first to find a row and its TypeEnum, and the same id is then looked up in the
 * type-specific set when kind-specific columns are needed. Reads project entities straight into
 * output models through AutoMapper. Writes save through the EF context first and only then publish
 * a bus event carrying the complex id. Device commands go to the Piran or Bsp driver picked by the
 * type, and a false result from a driver becomes a 304 response.
 */
using JKang.EventBus;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.EventBus.Events;
using ElmeRex.Hardware;
using ElmeRex.States;
using ElmeRex.Web.API.Input.Models;
using ElmeRex.Web.API.Output.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeRex.Web.API.Controllers
{
    /// <summary>
    /// Controller for video complex object operations
    /// </summary>
    public class VideoComplexesController : ApiBaseController
    {
        /// <summary>
        /// Driver for Piran complexes; they are reached through their controller IP stored in the
        /// Piran set.
        /// </summary>
        private readonly IPiranComplexDriver _piranDriver;
        /// <summary>
        /// Driver for Bsp complexes; they are reached through the CameraIp on the shared complex
        /// row.
        /// </summary>
        private readonly IBspComplexDriver _bspDriver;
        /// <summary>
        /// Receives created, updated, deleted and restored events, each published only after
        /// SaveChangesAsync has completed.
        /// </summary>
        private readonly IEventPublisher _eventBus;
        /// <summary>
        /// Holds the last camera mode per complex id; SwitchMode writes to it only after the device
        /// accepts the mode.
        /// </summary>
        private readonly IBspStateStore _bspStateStore;

        public VideoComplexesController(
            ILogger<VideoComplexesController> logger, ElmeRexContext context, AutoMapper.IMapper mapper,
            IPiranComplexDriver piranDriver, IBspComplexDriver bspDriver, IEventPublisher eventBus, IBspStateStore bspStateStore)
            : base(logger, context, mapper)
        {
            _piranDriver = piranDriver;
            _bspDriver = bspDriver;
            _eventBus = eventBus;
            _bspStateStore = bspStateStore;
        }


        /// <summary>
        /// Gets video complexes info
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public async Task<ActionResult<List<VideoComplexOutputModel>>> GetComplexes()
        {
            // A complex counts as visible only when both it and its secure object are active; the
            // same filter is repeated for the Bsp set below.
            var piranComplexes = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.PiranVideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive))
                .ToListAsync();

            var bspComplexes = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.BspVideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive))
                .ToListAsync();

            // The two kinds are merged and sorted by id, so they interleave; for example, Piran
            // ids 1 and 4 with Bsp ids 2 and 3 give 1, 2, 3, 4.
            var result = piranComplexes.Concat(bspComplexes).OrderBy(item => item.Id).ToList();
            return Ok(result);
        }

        /// <summary>
        /// Gets specified video complex info
        /// </summary>
        /// <param name="id">Video complex Id</param>
        [AllowAnonymous]
        [HttpGet("{id:int}")]
        public async Task<ActionResult<List<VideoComplexOutputModel>>> GetComplex(int id)
        {
            // The shared set is used only to find the row and its type; an inactive complex, or
            // one whose secure object is inactive, gives 404 just like a missing id.
            var complex = await _context.VideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Object with id {0} is not found", id));
            }

            VideoComplexOutputModel result = null;
            // Any type other than Piran goes to the Bsp branch.
            if (complex.TypeEnum == VideoComplexTypeEnum.Piran)
            {
                // SingleAsync throws if the type-specific row is missing; the active filter is not
                // repeated here because the lookup above has already applied it.
                result = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.PiranVideoComplexes
                    .AsNoTracking()
                    .Where(item => item.Id == id))
                    .SingleAsync();
            }
            else
            {
                result = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.BspVideoComplexes
                    .AsNoTracking()
                    .Where(item => item.Id == id))
                    .SingleAsync();
            }

            return Ok(result);
        }


        /// <summary>
        /// Gets video complexes linked with the specified secure object
        /// </summary>
        /// <param name="secureObjectId">Secure object Id</param>
        [AllowAnonymous]
        [HttpGet("secureObject/{secureObjectId:int}")]
        public async Task<ActionResult<List<VideoComplexOutputModel>>> GetComplexesByObject(int secureObjectId)
        {
            // Filters like GetComplexes, narrowed to one secure object; an unknown or inactive
            // object yields an empty list rather than 404.
            var piranComplexes = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.PiranVideoComplexes.AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive && item.SecureObjectId == secureObjectId))
                .ToListAsync();

            var bspComplexes = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.BspVideoComplexes.AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive && item.SecureObjectId == secureObjectId))
                .ToListAsync();

            var result = piranComplexes.Concat(bspComplexes).OrderBy(item => item.Id).ToList();
            return Ok(result);
        }


        /// <summary>
        /// Adds a new video complex
        /// </summary>
        /// <param name="model">Complex data</param>
        [HttpPost]
        public async Task<ActionResult<VideoComplexOutputModel>> AddComplex([FromBody] VideoComplexCreateInputModel model)
        {
            // The new complex may only be attached to an active secure object.
            var objectExists = await _context.SecureObjects.AsNoTracking()
                .Where(item => item.IsActive)
                .AnyAsync(item => item.Id == model.SecureObjectId);

            if (!objectExists)
            {
                return NotFound(string.Format("Secure object with id {0} was not found", model.SecureObjectId));
            }

            VideoComplexModel complex;
            // The requested type picks the entity subtype, and any value other than Piran produces
            // a Bsp entity.
            if (model.VideoComplexType == VideoComplexTypeEnum.Piran)
            {
                complex = _mapper.Map<PiranVideoComplexModel>(model);
                _context.Add(complex);
            }
            else
            {
                complex = _mapper.Map<BspVideoComplexModel>(model);
                _context.Add(complex);
            }

            // Saving before publishing makes complex.Id the stored id, which both the event and
            // the Location route use.
            await _context.SaveChangesAsync();

            await _eventBus.PublishEventAsync(new VideoComplexCreatedEvent(complex.Id));
            // The Location header points at GetComplex for the new id, and the body is mapped from
            // the saved entity.
            return CreatedAtAction(nameof(GetComplex), new { id = complex.Id }, _mapper.Map<VideoComplexOutputModel>(complex));
        }


        /// <summary>
        /// Updates video complex
        /// </summary>
        /// <param name="id">Video complex id</param>
        /// <param name="model">Video complex data</param>
        [HttpPut("{id:int}")]
        public async Task<ActionResult> UpdateVideoComplex(int id, [FromBody] VideoComplexUpdateInputViewModel model)
        {
            // Tracking is left on because the type-change branch sets IsActive on this entity and
            // saves it.
            var complex = await _context.VideoComplexes
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found", id));
            }

            // When the type is unchanged the existing row is edited in place; when it changes, the
            // old complex is deactivated and a new one is created instead.
            if (complex.TypeEnum == model.VideoComplexType)
            {
                if (complex.TypeEnum == VideoComplexTypeEnum.Piran)
                {
                    // This loads the tracked subtype row so the mapper can copy the model onto it
                    // and SaveChangesAsync can persist the result.
                    var piranComplex = await _context.PiranVideoComplexes
                        .SingleAsync(item => item.Id == id);
                    // The old address is kept so a change of controller IP can be detected after
                    // mapping.
                    var oldIp = piranComplex.ControllerIp;

                    piranComplex = _mapper.Map(model, piranComplex);

                    //NetParams must be edited by another call
                    if (piranComplex.ControllerIp != oldIp)
                    {
                        // A gateway and mask stored for the old IP no longer apply, so they are
                        // cleared; new values come only through SetNetParams.
                        piranComplex.ControllerGateway = null;
                        piranComplex.ControllerNetMask = null;
                    }
                }
                else if (complex.TypeEnum == VideoComplexTypeEnum.Bsp)
                {
                    var bspComplex = await _context.BspVideoComplexes
                        .SingleAsync(item => item.Id == id);
                    bspComplex = _mapper.Map(model, bspComplex);
                }

                // A single save persists the in-place edits before the updated event is sent.
                await _context.SaveChangesAsync();
                await _eventBus.PublishEventAsync(new VideoComplexUpdatedEvent(id));
            }
            else
            {
                //Logically delete old complex
                complex.IsActive = false;

                VideoComplexModel createdComplex = null;
                //Create new complex with new properties:
                if (model.VideoComplexType == VideoComplexTypeEnum.Piran)
                {
                    // The replacement copies the old complex's secure object, so the link to its
                    // object is kept while the complex gets a new id.
                    var newPiranComplex = _mapper.Map<PiranVideoComplexModel>(model);
                    newPiranComplex.IsActive = true;
                    newPiranComplex.SecureObjectId = complex.SecureObjectId;
                    _context.Add(newPiranComplex);
                    createdComplex = newPiranComplex;
                }
                else if (model.VideoComplexType == VideoComplexTypeEnum.Bsp)
                {
                    var newBspComplex = _mapper.Map<BspVideoComplexModel>(model);
                    newBspComplex.IsActive = true;
                    newBspComplex.SecureObjectId = complex.SecureObjectId;
                    _context.Add(newBspComplex);
                    createdComplex = newBspComplex;
                }

                // One save stores both the deactivation of the old row and the insert of the new
                // one.
                await _context.SaveChangesAsync();
                // Listeners are told that the old id was deleted before the new id is announced as
                // created.
                await _eventBus.PublishEventAsync(new VideoComplexDeletedEvent(id));
                await _eventBus.PublishEventAsync(new VideoComplexCreatedEvent(createdComplex.Id));
            }

            return Ok();
        }


        /// <summary>
        /// Deletes video complex
        /// </summary>
        /// <param name="id">Video complex Id</param>
        [HttpDelete("{id:int}")]
        public async Task<ActionResult> DeleteVideoComplex(int id)
        {
            // The query is tracked so the flag changes below are saved; a complex that is already
            // inactive, or whose object is inactive, gives 404.
            var complex = await _context.VideoComplexes
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found", id));
            }

            // This is a soft delete: the row stays with IsActive false and a UTC timestamp, which
            // Restore can undo.
            complex.IsActive = false;
            complex.DateDeleted = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new VideoComplexDeletedEvent(id));

            return Ok();
        }


        /// <summary>
        /// Restart a video complex camera
        /// </summary>
        /// <param name="id">Video complex Id</param>
        [AllowAnonymous]
        [HttpPost("{id:int}/restart")]
        public async Task<ActionResult> Restart(int id)
        {
            // This is a read-only lookup; it only selects the address and the driver to use.
            var complex = await _context.VideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found", id));
            }

            var success = false;
            // Piran complexes restart through the controller IP held in the Piran set, while Bsp
            // complexes use CameraIp from the shared row.
            if (complex.TypeEnum == VideoComplexTypeEnum.Piran)
            {
                var ip = await _context.PiranVideoComplexes.AsNoTracking()
                    .Where(item => item.Id == id)
                    .Select(item => item.ControllerIp)
                    .SingleAsync();
                success = await _piranDriver.ReloadCameraAsync(ip);
            }
            else if (complex.TypeEnum == VideoComplexTypeEnum.Bsp)
            {
                success = await _bspDriver.ReloadCameraAsync(complex.CameraIp);
            }

            // success stays false when the driver fails and also when the type matches neither
            // branch.
            if (!success)
            {
                // 304 is used as the failure response for device commands throughout this
                // controller.
                return StatusCode(304);
            }

            return Ok();
        }


        /// <summary>
        /// Sets network parameters for Piran decoder controller
        /// </summary>
        /// <param name="id">Video complex Id</param>
        [HttpPost("{id:int}/netParams")]
        public async Task<ActionResult> SetNetParams(int id, [FromBody] VideoComplexNetParametersInputModel model)
        {
            // Querying the Piran set directly means a Bsp id also gives 404 here, which the
            // message covers.
            var complex = await _context.PiranVideoComplexes
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found. Or it has invalid type for the operation.", id));
            }

            _logger.LogInformation(string.Format("An attempt to change a controller net parameters. Video complex id {0}", id));
            // The device is addressed at its current ControllerIp and told its new ip, mask and
            // gateway.
            var result = await _piranDriver.SetControllerConfigAsync(complex.ControllerIp, model.Ip, model.Mask, model.Gateway);
            _logger.LogInformation("Controller net parameters were updated." +
                "Old values(ip/mask/gateway): " + complex.ControllerIp + "/" + complex.ControllerNetMask + "/" + complex.ControllerGateway +
                "." +
                "New values(ip/mask/gateway): " + model.Ip + "/" + model.Mask + "/" + model.Gateway);

            // When the device rejects the change the database is left untouched, so stored values
            // keep matching the hardware.
            if (!result)
            {
                return StatusCode(304);
            }

            // Mapping happens only after device success, so ControllerIp and the net parameters
            // are saved together with what the controller now uses.
            complex = _mapper.Map(model, complex);
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new VideoComplexUpdatedEvent(id));

            return Ok();
        }


        /// <summary>
        /// Activates screen wiper for BSP camera
        /// </summary>
        /// <param name="id">Video complex Id</param>
        [AllowAnonymous]
        [HttpPost("{id:int}/wiper")]
        public async Task<ActionResult> ActivateWiper(int id)
        {
            // Nothing is written, so tracking is off; the lookup only supplies the type and
            // CameraIp.
            var complex = await _context.VideoComplexes.AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found.", id));
            }

            // An existing complex of the wrong kind gives 400 rather than 404, which separates "no
            // such complex" from "unsupported feature".
            if (complex.TypeEnum != VideoComplexTypeEnum.Bsp)
            {
                return BadRequest("Video complex doesn't have a wiper");
            }

            var result = await _bspDriver.ActivateScreenWiperAsync(complex.CameraIp);
            if (!result)
            {
                return StatusCode(304);
            }
            return Ok();
        }


        /// <summary>
        /// Switches light to specified state for BSP camera
        /// </summary>
        /// <param name="id">Video complex Id</param>
        /// <param name="lightOn">Is the light on</param>
        [AllowAnonymous]
        [HttpPost("{id:int}/light")]
        public async Task<ActionResult> SwitchLight(int id, [FromBody] bool lightOn)
        {
            // lightOn is read from the raw JSON body, so the request body is the bare value true
            // or false.
            var complex = await _context.VideoComplexes.AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found", id));
            }

            if (complex.TypeEnum != VideoComplexTypeEnum.Bsp)
            {
                return BadRequest("Video complex doesn't have light");
            }

            // The Bsp driver receives the requested state directly; nothing about the light is
            // stored in the database.
            var result = await _bspDriver.SwitchLightAsync(complex.CameraIp, lightOn);
            if (!result)
            {
                return StatusCode(304);
            }

            return Ok();
        }


        /// <summary>
        /// Switches camera to specified mode for BSP camera
        /// </summary>
        /// <param name="id">Video complex Id</param>
        /// <param name="mode">Camera mode</param>
        [AllowAnonymous]
        [HttpPost("{id:int}/mode")]
        public async Task<ActionResult> SwitchMode(int id, [FromBody] BSPCameraMode mode)
        {
            var complex = await _context.VideoComplexes.AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found", id));
            }

            if (complex.TypeEnum != VideoComplexTypeEnum.Bsp)
            {
                return BadRequest("Video complex doesn't have this function");
            }

            // The enum is sent to the driver as its integer value.
            var result = await _bspDriver.SetCameraModeAsync(complex.CameraIp, (int)mode);
            if (!result)
            {
                return StatusCode(304);
            }

            // The store is updated only after the camera confirms, keyed by complex id and not by
            // IP.
            _bspStateStore.UpdateMode(id, mode);
            return Ok();
        }


        /// <summary>
        /// Gets video complex types catalog
        /// </summary>
        [AllowAnonymous]
        [HttpGet("types")]
        public async Task<ActionResult<List<VideoComplexTypeOutputModel>>> GetVideoComplexTypes()
        {
            // The catalog is sorted by name and has no active filter, so every stored type is
            // returned.
            var result = await _mapper.ProjectTo<VideoComplexTypeOutputModel>(
                _context.VideoComplexTypes
                    .AsNoTracking()
                    .OrderBy(item => item.Name))
                .ToListAsync();

            return Ok(result);
        }

        /// <summary>
        /// Updates video complex secure object
        /// </summary>
        /// <param name="id">Video compex Id</param>
        /// <param name="secureObjectId">Secure object Id</param>
        [HttpPost("{id:int}/secureObject")]
        public async Task<ActionResult> UpdateSecureObject(int id, [FromBody] int secureObjectId)
        {
            // The complex must be active and still linked to an active object; it is tracked so
            // that the new link can be saved.
            var complex = await _context.VideoComplexes
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == id);

            if (complex == null)
            {
                return NotFound(string.Format("Complex woth id {0} is not found", id));
            }

            // The target object must exist and be active, so a complex cannot be moved onto a
            // deleted object.
            var secureObjectExists = await _context.SecureObjects.AsNoTracking()
                .Where(item => item.IsActive)
                .AnyAsync(item => item.Id == secureObjectId);

            if (!secureObjectExists)
            {
                return NotFound(string.Format("Secure object with id {0} is not found", secureObjectId));
            }

            // Only the foreign key changes; the complex keeps its id, so listeners receive an
            // updated event.
            complex.SecureObjectId = secureObjectId;
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new VideoComplexUpdatedEvent(id));

            return Ok();
        }


        /// <summary>
        /// Restores a deleted video complex
        /// </summary>
        /// <param name="id">Video complex Id</param>
        [HttpPost("{id:int}/restore")]
        public async Task<ActionResult> Restore(int id)
        {
            // There is no IsActive filter here, so soft-deleted complexes can be found; calling
            // this on an active complex also succeeds and republishes the restored event.
            var complex = await _context.VideoComplexes.SingleOrDefaultAsync(item => item.Id == id);
            if (complex == null)
            {
                return NotFound(string.Format("Video complex with id {0} was not found", id));
            }

            // Both soft-delete markers set by DeleteVideoComplex are reversed, but the owning
            // secure object's state is not checked.
            complex.IsActive = true;
            complex.DateDeleted = null;
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new VideoComplexRestoredEvent(id));
            return Ok();
        }


        /// <summary>
        /// Updates complex automatic reloading setting
        /// </summary>
        /// <param name="id">Complex id</param>
        /// <param name="value">Value</param>
        [HttpPost("{id:int}/autoReloadingEnabled")]
        public async Task<ActionResult> UpdateAutoReloadingEnabled(int id, [FromBody] bool value)
        {
            // Unlike the other edits, only the complex's own IsActive is checked here and not its
            // secure object's.
            var complex = await _context.VideoComplexes.SingleOrDefaultAsync(item => item.Id == id && item.IsActive);
            if (complex == null)
            {
                return NotFound(string.Format("Complex with id {0} is not found", id));
            }

            // The flag lives on the shared row, but the change is accepted only for Piran
            // complexes.
            if (complex.TypeEnum != VideoComplexTypeEnum.Piran)
            {
                return BadRequest("Complex doesn't support the feature");
            }

            complex.ReloadAutomatically = value;
            await _context.SaveChangesAsync();
            await _eventBus.PublishEventAsync(new VideoComplexUpdatedEvent(id));

            return Ok();
        }
    }
}
